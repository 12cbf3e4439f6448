/*
 * BepInEx entry point. Load reads the archetype datablocks before applying every Harmony patch in
 * the assembly, so Settings is already filled when the hooks first run. The injected component
 * types are registered with IL2CPP later, once startup assets are loaded.
 */
using BepInEx;
using BepInEx.IL2CPP;
using GTFO.API;
using HarmonyLib;
using UnhollowerRuntimeLib;

namespace BulletWeaponPlus {
    [BepInPlugin(GUID, NAME, VERSION)]
    public class Plugin : BasePlugin {
        private Harmony m_Harmony;
        public const string GUID = "com.ixlevel.BulletWeaponPlus";
        public const string NAME = "BulletWeaponPlus";
        public const string VERSION = "1.0.0";

        public override void Load() {
            CustomDatablockManager.Initialize();
            m_Harmony = new Harmony(GUID);
            m_Harmony.PatchAll();

            CoroutineHandler.Init();

            AssetAPI.OnStartupAssetsLoaded += AssetAPI_OnStartupAssetsLoaded;
        }

        private void AssetAPI_OnStartupAssetsLoaded() {
            // These types must be registered before Patch can AddComponent them onto weapons.
            ClassInjector.RegisterTypeInIl2Cpp<BulletWeaponPlus>();
            ClassInjector.RegisterTypeInIl2Cpp<BulletWeaponPlus_Beam>();
            ClassInjector.RegisterTypeInIl2Cpp<BulletWeaponPlus_Throwable>();
            ClassInjector.RegisterTypeInIl2Cpp<BulletWeaponPlus_Shooter>();
            ClassInjector.RegisterTypeInIl2Cpp<PhysicsProjectile>();

            ClassInjector.RegisterTypeInIl2Cpp<Manager_ExplosiveBullets>();
            ClassInjector.RegisterTypeInIl2Cpp<Manager_FireRateMod>();
            ClassInjector.RegisterTypeInIl2Cpp<Manager_WeaponSilencer>();
        }
    }
}
