/*
 * Harmony hooks that hand configured weapons over to BulletWeaponPlus components and adjust the
 * projectiles they fire. At gear spawn, a weapon whose archetype ID is in
 * CustomDatablockManager.Settings gets a component chosen by BulletType. Wielding adds that
 * component to s_BWP_Collection by native pointer and unwielding removes it, and Fire is
 * redirected only while the weapon is in that collection. Targeting projectiles from fire calls
 * marked with a burstSize of 65536 receive pellet data and an explosion target mask of 69, which
 * the collision hooks use to recognise them.
 */
using Agents;
using Enemies;
using Gear;
using HarmonyLib;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BulletWeaponPlus {
    [HarmonyLib.HarmonyPatch]
    internal class Patch {
        public static Dictionary<IntPtr, BulletWeaponPlus> s_BWP_Collection = new Dictionary<IntPtr, BulletWeaponPlus>();
        /// <summary>
        /// Built once when Patch is first initialised, and written back to LayerManager after each
        /// tagged projectile's collision check.
        /// </summary>
        public static int EnemyProjectileMask = LayerManager.Current.GetMask("PlayerMover", "PlayerSynced", "Default", "Default_NoGraph", "Default_BlockGraph", "ProjectileBlocker", "Dynamic");

        [HarmonyLib.HarmonyPrefix]
        [HarmonyLib.HarmonyPatch(typeof(BulletWeapon), nameof(BulletWeapon.OnGearSpawnComplete))]
        [HarmonyLib.HarmonyPatch(typeof(BulletWeaponSynced), nameof(BulletWeaponSynced.OnGearSpawnComplete))]
        public static bool OnGearSpawnComplete(BulletWeapon __instance) {
            // Weapons without an enabled datablock keep the game's own spawn logic.
            if (!CustomDatablockManager.Settings.TryGetValue(__instance.ArchetypeData.persistentID, out AdvancedArchetypeDatablock bwp_as_BWP)) { return true; }
            if (__instance.GetComponent<BulletWeaponPlus>() == null) {
                BulletWeaponPlus bwp;
                switch (bwp_as_BWP.AdvancedArchetype.BulletType) {
                    default: bwp = __instance.gameObject.AddComponent<BulletWeaponPlus>(); break;
                    case eBulletType.Beam: bwp = __instance.gameObject.AddComponent<BulletWeaponPlus_Beam>(); break;
                    case eBulletType.ThrowingWeapon: bwp = __instance.gameObject.AddComponent<BulletWeaponPlus_Throwable>(); break;
                    case eBulletType.Shooter: bwp = __instance.gameObject.AddComponent<BulletWeaponPlus_Shooter>(); break;
                }
                bwp.OnGearSpawnComplete(__instance);

                // Returning false skips the original OnGearSpawnComplete, so the added component's
                // own OnGearSpawnComplete takes its place; if the component already exists, the
                // original runs instead.
                return false;
            }
            return true;
        }

        [HarmonyLib.HarmonyPostfix]
        [HarmonyLib.HarmonyPatch(typeof(BulletWeapon), nameof(BulletWeapon.OnWield))]
        public static void OnWield(BulletWeapon __instance) {
            if (!__instance.GetComponent<BulletWeaponPlus>()) { return; }
            // Entries are keyed by the native IL2CPP pointer, so repeated wields of the same
            // weapon add only one entry.
            if (s_BWP_Collection.ContainsKey(__instance.Pointer)) { return; }
            s_BWP_Collection.Add(__instance.Pointer, __instance.GetComponent<BulletWeaponPlus>());
        }


        [HarmonyLib.HarmonyPostfix]
        [HarmonyLib.HarmonyPatch(typeof(BulletWeapon), nameof(BulletWeapon.OnUnWield))]
        public static void OnUnWield(BulletWeapon __instance) {
            if (!__instance.GetComponent<BulletWeaponPlus>()) { return; }
            if (!s_BWP_Collection.ContainsKey(__instance.Pointer)) { return; }
            s_BWP_Collection.Remove(__instance.Pointer);
        }

        [HarmonyLib.HarmonyPrefix]
        [HarmonyLib.HarmonyPatch(typeof(BulletWeapon), nameof(BulletWeapon.Fire))]
        [HarmonyLib.HarmonyPatch(typeof(BulletWeaponSynced), nameof(BulletWeaponSynced.Fire))]
        public static bool Fire(BulletWeapon __instance) {
            if (!s_BWP_Collection.TryGetValue(__instance.Pointer, out BulletWeaponPlus bwp)) { return true; }

            // Returning false means the game's own Fire never runs for a wielded configured
            // weapon.
            bwp.Fire(__instance, true);
            return false;
        }

        [HarmonyLib.HarmonyPrefix]
        [HarmonyLib.HarmonyPatch(typeof(ProjectileBase), nameof(ProjectileBase.Collision))]
        public static void ProjectileBase_Collision(ProjectileBase __instance, Ray ray, RaycastHit hit) {
            // Only projectiles tagged in DoFireTargeting are handled here; this prefix returns
            // void, so the original Collision still runs afterwards.
            if (__instance.m_explosionTargetMask != 69) { return; }

            var particles = hit.collider.GetComponent<IDamageable>();
            if (particles == null) { return; }
            // Colliders without an IDamageable or without a base agent are left to the original
            // Collision alone.
            if (particles.GetBaseAgent() == null) { return; }

            particles.BulletDamage(__instance.m_maxDamage, null, __instance.transform.position, __instance.transform.forward, -__instance.transform.forward, false, 1f, 1f);

            if (__instance.m_vfxHit != null) {
                __instance.m_vfxHit.Play(__instance.transform.position, __instance.transform.rotation, 0U);
            }
            __instance.m_vfxFire.Stop();
        }

        [HarmonyLib.HarmonyPrefix]
        [HarmonyLib.HarmonyPatch(typeof(ProjectileBase), nameof(ProjectileBase.CheckCollision))]
        public static void ProjectileBase_Pre_CheckCollision(ProjectileBase __instance) {
            if (__instance.m_explosionTargetMask != 69) { return; }
            // For tagged projectiles only, the global enemy-projectile mask is swapped for the
            // bullet-weapon ray mask during CheckCollision and set back in the postfix below, so
            // other projectiles keep the usual mask.
            LayerManager.MASK_ENEMY_PROJECTILE_COLLIDERS = LayerManager.MASK_BULLETWEAPON_RAY;
        }

        [HarmonyLib.HarmonyPostfix]
        [HarmonyLib.HarmonyPatch(typeof(ProjectileBase), nameof(ProjectileBase.CheckCollision))]
        public static void ProjectileBase_Post_CheckCollision(ProjectileBase __instance) {
            if (__instance.m_explosionTargetMask != 69) { return; }
            LayerManager.MASK_ENEMY_PROJECTILE_COLLIDERS = EnemyProjectileMask;
        }

        [HarmonyLib.HarmonyPostfix]
        [HarmonyLib.HarmonyPatch(typeof(ProjectileManager), nameof(ProjectileManager.DoFireTargeting))]
        public static void DoFireTargeting(ProjectileManager __instance, ProjectileManager.pFireTargeting data) {
            if (data.burstSize != 65536) { return; }

            var targeting = ProjectileManager.s_tempGO.GetComponent<ProjectileTargeting>();
            if (targeting == null) { return; }

            // Pellet data comes from the static BulletWeaponPlus.s_TempPelletData, so it must hold
            // the firing weapon's values when DoFireTargeting runs.
            if (BulletWeaponPlus.s_TempPelletData.OverrideLight) {
                targeting.LightColor = BulletWeaponPlus.s_TempPelletData.LightColor;
                targeting.LightRange = BulletWeaponPlus.s_TempPelletData.LightRange;
            }

            if (BulletWeaponPlus.s_TempPelletData.OverrideSpeed) {
                targeting.Speed = BulletWeaponPlus.s_TempPelletData.Speed;
            }
            else {
                // Without an override, the spawned speed is scaled; for example, a speed of 10
                // with a SpeedMulti of 1.5 becomes 15.
                targeting.Speed *= BulletWeaponPlus.s_TempPelletData.SpeedMulti;
            }

            targeting.m_maxDamage = BulletWeaponPlus.s_TempPelletData.Damage;
            // ProjectileBase_Collision and both CheckCollision hooks test for this tag.
            targeting.m_explosionTargetMask = 69;
        }

        [HarmonyLib.HarmonyPostfix]
        [HarmonyLib.HarmonyPatch(typeof(Dam_EnemyDamageLimb), nameof(Dam_EnemyDamageLimb.BulletDamage))]
        public static void Enemy_BulletDamage(Dam_EnemyDamageLimb __instance, ref float dam) {
            // There is no weapon check here, so every bullet hit on an enemy limb, from any
            // weapon, emits a detectable noise at that enemy's position with a radius of 0.01 to 1
            // that does not spread to neighbouring areas.
            NM_NoiseData noise = new NM_NoiseData();
            noise.includeToNeightbourAreas = false;

            noise.node = __instance.GlueTargetEnemyAgent.CourseNode;
            noise.noiseMaker = null;
            noise.position = __instance.GlueTargetEnemyAgent.transform.position;
            noise.radiusMax = 1f;
            noise.radiusMin = 0.01f;
            noise.raycastFirstNode = true;
            noise.type = NM_NoiseType.Detectable;
            NoiseManager.MakeNoise(noise);
        }
    }
}
