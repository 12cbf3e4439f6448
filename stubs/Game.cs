// Stand-in for the game: the classes and members the plug-ins call, each doing the game's part
// plainly so that its effect can be seen; noises, sounds, lights and explosions are kept where the
// host can read them. Methods the plug-ins patch are kept from being inlined.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using AIGraph;
using Agents;
using ChainedPuzzles;
using Enemies;
using FX_EffectSystem;
using GameData;
using Gear;
using LevelGeneration;
using Player;
using SNetwork;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Agents
{
    public class Agent : MonoBehaviour
    {
        public float Health = 100f;
        public AIG_CourseNode CourseNode;
        public eDimensionIndex DimensionIndex;
        internal uint m_damageSearchID;

        public Agent() { }
        public Agent(IntPtr pointer) : base(pointer) { }

        public Vector3 Position => transform.position;
        public Vector3 EyePosition => transform.position;
    }
}

namespace Enemies
{
    public class EnemyAgent : Agent { }
}

namespace Player
{
    public class PlayerAgent : Agent, INM_NoiseMaker
    {
        public enum NoiseType { None, Test }

        public static float LastLocalShotFiredTime;

        public SNet_Player Owner = new();
        public bool IsLocallyOwned;
        public FirstPersonItemHolder FPItemHolder;
        public PlayerLocomotion Locomotion;
        public PlayerInventoryBase Inventory = new();
        public PlayerSync Sync = new();
        public FPSCamera FPSCamera;
        public NoiseType Noise;
        public Vector3 TargetLookDir;
    }

    public class FirstPersonItemHolder
    {
        public bool ItemDownTrigger;
        public bool ItemAimTrigger;
        public float LastDontRelaxTime;

        /// <summary>Keeps the item from relaxing for a while.</summary>
        public void DontRelax() => LastDontRelaxTime = Clock.Time;
    }

    public class PlayerLocomotion
    {
        public bool IsRunning;
    }

    public class PlayerInventoryBase
    {
        public ItemEquippable WieldedItem;

        /// <summary>Refills the wielded weapon's clip.</summary>
        public void DoReload()
        {
            if (WieldedItem is BulletWeapon weapon) weapon.m_clip = weapon.ClipSize;
        }
    }

    public class PlayerSync
    {
        public int FiredBullets;

        public void RegisterFiredBullets(int count) => FiredBullets += count;
    }

    public enum InventorySlot { None, GearStandard, GearSpecial, GearClass }

    public struct pItemData
    {
        public uint itemID_gearCRC;
    }

    public static class PlayerManager
    {
        internal static PlayerAgent s_LocalPlayer;

        public static PlayerAgent GetLocalPlayerAgent() => s_LocalPlayer;
    }
}

namespace SNetwork
{
    public static class SNet
    {
        /// <summary>The local player hosts the session.</summary>
        public static bool IsMaster { get; set; } = true;
    }

    public class SNet_Player
    {
        public bool IsBot;
    }
}

namespace AIGraph
{
    public class AIG_CourseNode
    {
        public LG_Zone m_zone = new();
    }
}

namespace LevelGeneration
{
    public class LG_Zone
    {
        public eDimensionIndex DimensionIndex;
        public eLocalZoneIndex LocalIndex;
        public LG_Gate m_sourceGate = new();
    }

    public class LG_Gate
    {
        public bool HasBeenOpenedDuringPlay;
    }
}

namespace ChainedPuzzles
{
    public enum ProjectileType { TargetingSmall, TargetingMedium, TargetingLarge }
}

namespace GameData
{
    public class GameDataBlockBase
    {
        internal static readonly Dictionary<(Type, uint), GameDataBlockBase> s_Loaded = new();

        public uint persistentID;
        public string name;

        internal GameDataBlockBase Copy() => (GameDataBlockBase)MemberwiseClone();
    }

    public class GameDataBlockBase<T> : GameDataBlockBase where T : GameDataBlockBase<T>
    {
        /// <summary>Null where no block of that ID was loaded.</summary>
        public static T GetBlock(uint id) => s_Loaded.GetValueOrDefault((typeof(T), id)) as T;
        public static T[] GetAllBlocks() => s_Loaded.Values.OfType<T>().ToArray();
    }

    public class ItemFPSSettingsDataBlock : GameDataBlockBase<ItemFPSSettingsDataBlock>
    {
        public Vector3 localPosZoom;
        public Vector3 localRotZoom;
    }

    public class ItemDataBlock : GameDataBlockBase<ItemDataBlock>
    {
        public string publicName;
        public bool ShowCrosshairWhenAiming = true;
        public InventorySlot inventorySlot;
        public string SightLookAlign = "Sight", MuzzleAlign = "Muzzle", BackpackAlign = "Backpack";
    }

    public enum eWeaponFireMode { SemiAuto, Burst, Auto, SemiBurst }

    public class ArchetypeDataBlock : GameDataBlockBase<ArchetypeDataBlock>
    {
        public string PublicName;
        public eWeaponFireMode FireMode;
        public float Damage, StaggerDamageMulti = 1f, PrecisionDamageMulti = 1f;
        /// <summary>Full damage up to x metres, none from y on.</summary>
        public Vector2 DamageFalloff = new(50f, 100f);
        public float AimSpread, HipFireSpread;
        public int ShotgunBulletCount = 1;
        public float ShotgunBulletSpread, ShotgunConeSize;
        public bool PiercingBullets;
        public int PiercingDamageCountLimit;
        public float CostOfBullet = 1f, ShotDelay;
        public int DefaultClipSize;
    }

    public class PlayerDataBlock : GameDataBlockBase<PlayerDataBlock>
    {
        public float AmmoStandardMaxCap, AmmoSpecialMaxCap, AmmoClassMaxCap;
    }

    public class RecoilDataBlock { }

    public static class GameDataInit
    {
        /// <summary>The game's data files, block by block. Each weapon's item block has its archetype's ID.</summary>
        public static readonly List<GameDataBlockBase> DataFiles = new()
        {
            new ItemFPSSettingsDataBlock { persistentID = 10, name = "Bio_Tracker_FPS", localPosZoom = new Vector3(0f, -0.1f, 0.3f), localRotZoom = new Vector3(-5f, 0f, 0f) },
            new ItemDataBlock { persistentID = 28, name = "Bio_Tracker", publicName = "Bio Tracker" },
            new PlayerDataBlock { persistentID = 1, AmmoStandardMaxCap = 100f, AmmoSpecialMaxCap = 60f, AmmoClassMaxCap = 40f },
            new ArchetypeDataBlock { persistentID = 1, PublicName = "Pistol", FireMode = eWeaponFireMode.SemiAuto, Damage = 20f, HipFireSpread = 1f, AimSpread = 0.5f, ShotDelay = 0.1f, DefaultClipSize = 12 },
            new ItemDataBlock { persistentID = 1, publicName = "Pistol", inventorySlot = InventorySlot.GearStandard },
            new ArchetypeDataBlock { persistentID = 2, PublicName = "Shotgun", FireMode = eWeaponFireMode.SemiAuto, Damage = 10f, ShotgunBulletCount = 5, ShotgunBulletSpread = 0.5f, ShotgunConeSize = 2f, ShotDelay = 0.15f, DefaultClipSize = 6 },
            new ItemDataBlock { persistentID = 2, publicName = "Shotgun", inventorySlot = InventorySlot.GearSpecial },
            new ArchetypeDataBlock { persistentID = 3, PublicName = "Sniper", FireMode = eWeaponFireMode.SemiAuto, Damage = 50f, PiercingBullets = true, PiercingDamageCountLimit = 3, ShotDelay = 0.15f, DefaultClipSize = 5 },
            new ItemDataBlock { persistentID = 3, publicName = "Sniper", inventorySlot = InventorySlot.GearSpecial },
            new ArchetypeDataBlock { persistentID = 4, PublicName = "Rifle", FireMode = eWeaponFireMode.Auto, Damage = 8f, HipFireSpread = 1f, AimSpread = 0.5f, ShotDelay = 0.1f, DefaultClipSize = 30 },
            new ItemDataBlock { persistentID = 4, publicName = "Rifle", inventorySlot = InventorySlot.GearClass },
        };

        /// <summary>Loads a fresh copy of each block of the data files.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initialize()
        {
            GameDataBlockBase.s_Loaded.Clear();
            foreach (var block in DataFiles)
                GameDataBlockBase.s_Loaded[(block.GetType(), block.persistentID)] = block.Copy();
        }
    }
}

namespace FX_EffectSystem
{
    /// <summary>An effect keeps how often and where it was last played.</summary>
    public class FX_EffectBase
    {
        public int m_plays;
        public bool m_stopped;
        public Vector3 m_position, m_target;

        public void Play() => m_plays++;

        public void Play(Vector3 position, Quaternion rotation, uint seed) => Play(null, position, rotation);

        public void Play(object trigger, Vector3 position, Quaternion rotation)
        {
            m_plays++;
            m_position = position;
            m_target = FX_Manager.EffectTargetPosition;
        }

        public void Stop() => m_stopped = true;
    }

    public class FX_EffectBase_Poolable : FX_EffectBase { }

    public class FX_Pool
    {
        public readonly List<FX_EffectBase_Poolable> m_acquired = new();

        public FX_EffectBase_Poolable AquireEffect()
        {
            var effect = new FX_EffectBase_Poolable();
            m_acquired.Add(effect);
            return effect;
        }
    }

    public class FX_PointLight
    {
        public Color m_color;
        public float m_range, m_intensity;
        public Vector3 m_position;
        public bool m_isOn, m_allocated = true;

        public void SetColor(Color color) => m_color = color;
        public void SetRange(float range) => m_range = range;
        public void UpdateData() { }
        public void UpdateTransform() { }
    }

    public static class FX_Manager
    {
        public static Vector3 EffectTargetPosition;
        public static bool PlayLocalVersion;
        /// <summary>Every light allocated; a freed one is no longer allocated.</summary>
        public static readonly List<FX_PointLight> Lights = new();

        public static bool TryAllocateFXLight(ref FX_PointLight light, bool important)
        {
            light = new FX_PointLight();
            lock (Lights) Lights.Add(light);
            return true;
        }

        public static void DeallocateFXLight(FX_PointLight light) => light.m_allocated = false;
    }
}

namespace Gear
{
    public class EnemyScanner : ItemEquippable
    {
        /// <summary>Whether the last tag update saw the player aiming, which tags a single enemy.</summary>
        public bool m_TaggedWhileAiming;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateTagProgress()
        {
            m_TaggedWhileAiming = FPItemHolder.ItemAimTrigger;
        }
    }

    public class Weapon : ItemEquippable
    {
        public class WeaponHitData
        {
            public PlayerAgent owner;
            public float damage, staggerMulti = 1f, precisionMulti = 1f, maxRayDist, randomSpread, angOffsetX, angOffsetY;
            public Vector2 damageFalloff;
            public Vector3 fireDir;
            public RaycastHit rayHit;
        }

        public static WeaponHitData s_weaponRayData = new();

        /// <summary>
        /// Turns fireDir by the angle offsets and by a random angle within randomSpread degrees,
        /// then casts from the origin up to maxRayDist on the bullet ray mask.
        /// </summary>
        public static bool CastWeaponRay(Transform alignTransform, ref WeaponHitData weaponRayData, Vector3 originPos)
        {
            var spread = Random.insideUnitCircle * weaponRayData.randomSpread;
            weaponRayData.fireDir = Quaternion.AngleAxis(weaponRayData.angOffsetX + spread.x, alignTransform.up)
                * Quaternion.AngleAxis(weaponRayData.angOffsetY + spread.y, alignTransform.right) * weaponRayData.fireDir;
            return Physics.Raycast(new Ray(originPos, weaponRayData.fireDir), out weaponRayData.rayHit, weaponRayData.maxRayDist, LayerManager.MASK_BULLETWEAPON_RAY);
        }
    }

    public class BulletWeaponArchetype
    {
        public ArchetypeDataBlock m_archetypeData;
        /// <summary>True while the trigger is held.</summary>
        public bool m_firing;

        public BulletWeaponArchetype(ArchetypeDataBlock archetypeData)
        {
            m_archetypeData = archetypeData;
        }
    }

    public class BulletWeapon : Weapon
    {
        public static FX_Pool s_tracerPool = new();

        public ArchetypeDataBlock ArchetypeData;
        public BulletWeaponArchetype m_archeType;
        public RecoilDataBlock RecoilData;
        public SpringVector3 m_recoilPosOffset, m_recoilRotOffset;
        public CellSoundPlayer _Sound_k__BackingField;
        public bool m_gearSpawnComplete;
        public WeaponFlashlight AttachedFlashlight;
        public Transform SightLookAlign, MuzzleAlign, BackpackAlign, ShellEjectAlign;
        public ShellCasingData ShellCasingData;
        public FX_EffectBase m_muzzleFlash;
        public GameObject m_rotatingCylinder;
        public CylinderRotationCoroutine m_cylinderRotationCoroutineScript;
        public List<Animator> m_itemPartAnimators = new();
        public float MaxRayDist = 100f, m_lastFireTime, m_fireRecoilCooldown = 0.5f;
        public int m_clip;
        public uint m_damageSearchID;
        private float m_nextShotTime;

        public CellSoundPlayer Sound { get => _Sound_k__BackingField; set => _Sound_k__BackingField = value; }
        public int ClipSize => ArchetypeData.DefaultClipSize;
        public string ArchetypeName => ArchetypeData.PublicName;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void OnGearSpawnComplete()
        {
            m_archeType = new BulletWeaponArchetype(ArchetypeData);
            RecoilData = new RecoilDataBlock();
            m_recoilPosOffset = new SpringVector3();
            m_recoilRotOffset = new SpringVector3();
            Sound = new CellSoundPlayer();
            m_gearSpawnComplete = true;
            SightLookAlign = transform.FindChildRecursive(ItemDataBlock.SightLookAlign);
            MuzzleAlign = transform.FindChildRecursive(ItemDataBlock.MuzzleAlign);
            BackpackAlign = transform.FindChildRecursive(ItemDataBlock.BackpackAlign);
            SetupAudioEvents();
            SetupArchetype();
            SetupEffects();
        }

        public void SetupAudioEvents() { }
        public void SetupArchetype() { }
        public void SetupEffects() => m_muzzleFlash = new FX_EffectBase();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnWield() => Owner.Inventory.WieldedItem = this;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnUnWield()
        {
            m_archeType.m_firing = false;
            Owner.Inventory.WieldedItem = null;
        }

        /// <summary>While wielded with the trigger held, fires once each shot delay.</summary>
        public void Update()
        {
            if (Owner?.Inventory.WieldedItem != this || !m_archeType.m_firing || Clock.Time < m_nextShotTime) return;
            Fire();
            m_nextShotTime = Clock.Time + ArchetypeData.ShotDelay;
        }

        /// <summary>One ray from the camera, its hit damaged, the clip less one.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Fire(bool resetRecoilSimilarity = true)
        {
            m_lastFireTime = Clock.Time;
            s_weaponRayData = new WeaponHitData
            {
                owner = Owner,
                damage = ArchetypeData.Damage,
                damageFalloff = ArchetypeData.DamageFalloff,
                maxRayDist = MaxRayDist,
                fireDir = Owner.FPSCamera.transform.forward,
                randomSpread = FPItemHolder.ItemAimTrigger ? ArchetypeData.AimSpread : ArchetypeData.HipFireSpread,
            };
            if (CastWeaponRay(Owner.FPSCamera.transform, ref s_weaponRayData, Owner.FPSCamera.Position)) BulletHit(s_weaponRayData, true);
            m_muzzleFlash.Play();
            ApplyRecoil(resetRecoilSimilarity);
            m_clip--;
        }

        /// <summary>
        /// When asked to do damage, the hit damageable takes the ray's damage, less its fall-off over
        /// the whole distance; an agent is damaged once per damage search ID.
        /// </summary>
        public static bool BulletHit(WeaponHitData weaponRayData, bool doDamage, float additionalDis = 0f, uint damageSearchID = 0U)
        {
            var damageable = weaponRayData.rayHit.collider?.GetComponent<IDamageable>();
            if (!doDamage || damageable == null) return false;
            var agent = damageable.GetBaseAgent();
            if (damageSearchID != 0U && agent != null)
            {
                if (agent.m_damageSearchID == damageSearchID) return false;
                agent.m_damageSearchID = damageSearchID;
            }
            var falloff = weaponRayData.damageFalloff;
            float distance = weaponRayData.rayHit.distance + additionalDis;
            float damage = weaponRayData.damage * Mathf.Clamp((falloff.y - distance) / (falloff.y - falloff.x), 0f, 1f);
            damageable.BulletDamage(damage, weaponRayData.owner, weaponRayData.rayHit.point, weaponRayData.fireDir, weaponRayData.rayHit.normal, true, weaponRayData.staggerMulti, weaponRayData.precisionMulti);
            return true;
        }

        /// <summary>Kicks the view up a degree.</summary>
        public void ApplyRecoil(bool resetSimilarity) => m_recoilRotOffset.velocity.x -= 1f;

        public void TriggerFireAnimationSequence() { }
        public void UpdateAmmoStatus() { }
        public void TriggerSingleFireAudio() { }
        public void TriggerSyncedBurstFirePerShotAudio() { }
        public void TriggerSyncedAutoFirePerShotAudio() { }
    }

    /// <summary>A weapon held by another player, as this client sees it.</summary>
    public class BulletWeaponSynced : BulletWeapon
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnGearSpawnComplete() => base.OnGearSpawnComplete();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Fire(bool resetRecoilSimilarity = true) => base.Fire(resetRecoilSimilarity);
    }

    public class WeaponFlashlight : MonoBehaviour
    {
        public bool m_enabled;

        public void SetEnabled(bool enabled) => m_enabled = enabled;
    }

    public class CylinderRotationCoroutine : MonoBehaviour
    {
        public Quaternion RotationAngle;
    }

    public static class WeaponShellManager
    {
        public static int s_ejected;

        public static void RegisterFPSShellEject(ShellTypes type, Transform align) => s_ejected++;
        public static void EjectShell(ShellTypes type, Vector3 position, Quaternion rotation, Vector3 direction) => s_ejected++;
    }
}

public static class Clock
{
    public static float Time => UnityEngine.Time.time;
}

public static class MathUtil
{
    public static float DegreeToRadian(float degrees) => degrees * Mathf.Deg2Rad;
}

public static class TransformExtensions
{
    public static Transform FindChildRecursive(this Transform transform, string name)
    {
        foreach (var child in transform.m_Children)
        {
            var found = child.name == name ? child : child.FindChildRecursive(name);
            if (found != null) return found;
        }
        return null;
    }
}

public class SpringVector3
{
    public Vector3 velocity;
}

public class CellSoundPlayer
{
    /// <summary>The events posted, in order.</summary>
    public readonly List<uint> m_posted = new();

    public void Post(uint eventID, Vector3 position) => m_posted.Add(eventID);
}

public enum ShellTypes { INVALID, Shell_Rifle }

public class ShellCasingData
{
    public ShellTypes ShellCasingType;
}

public enum eDimensionIndex { Reality, Dimension_1 }

public enum eLocalZoneIndex { Zone_0, Zone_1 }

public class LayerManager
{
    public static LayerManager Current { get; } = new();

    public static int MASK_WORLD = LayerMask.GetMask("Default", "Default_NoGraph", "Default_BlockGraph");
    public static int MASK_BULLETWEAPON_RAY = LayerMask.GetMask("Default", "Default_NoGraph", "Default_BlockGraph", "Dynamic", "PlayerSynced", "EnemyDamagable");
    public static int MASK_ENEMY_PROJECTILE_COLLIDERS = LayerMask.GetMask("PlayerMover", "PlayerSynced", "Default", "Default_NoGraph", "Default_BlockGraph", "ProjectileBlocker", "Dynamic");
    public static int MASK_ENEMY_DAMAGABLE = LayerMask.GetMask("EnemyDamagable");
    public static int MASK_EXPLOSION_TARGETS = LayerMask.GetMask("EnemyDamagable", "PlayerSynced");
    public static int MASK_ENEMY_EXPLOSION_TARGETS = MASK_ENEMY_DAMAGABLE;
    public static int MASK_EXPLOSION_BLOCKERS = MASK_WORLD;

    public int GetMask(params string[] layerNames) => LayerMask.GetMask(layerNames);
}

public class FPSCamera : MonoBehaviour
{
    public Vector3 Position => transform.position;
    /// <summary>A point far ahead on the camera's line.</summary>
    public Vector3 CameraRayPos => Position + transform.forward * 100f;
}

public interface INM_NoiseMaker { }

public enum NM_NoiseType { Detectable, InstaDetect }

public struct NM_NoiseData
{
    public Vector3 position;
    public float radiusMin, radiusMax, yScale;
    public NM_NoiseType type;
    public bool includeToNeightbourAreas, raycastFirstNode;
    public AIG_CourseNode node;
    public INM_NoiseMaker noiseMaker;
}

public static class NoiseManager
{
    public static readonly List<NM_NoiseData> Noises = new();

    public static void MakeNoise(NM_NoiseData noiseData) => Noises.Add(noiseData);
}

public static class DamageUtil
{
    public static readonly List<(Vector3 Position, float Radius, float Damage)> Explosions = new();

    /// <summary>Each agent with a collider in the radius on the target mask takes the damage once.</summary>
    public static void DoExplosionDamage(Vector3 sourcePos, float radius, float damage, int layerMask, int layerMaskBlocker, bool addForce, float force)
    {
        Explosions.Add((sourcePos, radius, damage));
        foreach (var agent in Physics.OverlapSphere(sourcePos, radius, layerMask).Select(c => c.GetComponent<IDamageable>()?.GetBaseAgent()).Where(a => a != null).Distinct())
            agent.Health -= damage;
    }
}

public interface IDamageable
{
    Agent GetBaseAgent();
    void BulletDamage(float dam, Agent sourceAgent, Vector3 position, Vector3 direction, Vector3 normal, bool allowDirectionalBonus, float staggerMulti, float precisionMulti);
    T TryCast<T>() where T : class;
}

public class Dam_EnemyDamageLimb : MonoBehaviour, IDamageable
{
    public EnemyAgent GlueTargetEnemyAgent;

    public Agent GetBaseAgent() => GlueTargetEnemyAgent;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void BulletDamage(float dam, Agent sourceAgent, Vector3 position, Vector3 direction, Vector3 normal, bool allowDirectionalBonus, float staggerMulti, float precisionMulti) =>
        GlueTargetEnemyAgent.Health -= dam;
}

public class Dam_PlayerDamageBase : MonoBehaviour, IDamageable
{
    public PlayerAgent Owner;

    public Agent GetBaseAgent() => Owner;

    public void BulletDamage(float dam, Agent sourceAgent, Vector3 position, Vector3 direction, Vector3 normal, bool allowDirectionalBonus, float staggerMulti, float precisionMulti) =>
        Owner.Health -= dam;
}

public class Item : MonoBehaviour
{
    public ItemDataBlock ItemDataBlock;
    public ItemReplicationWrapper ReplicationWrapper;

    public Item() { }
    public Item(IntPtr pointer) : base(pointer) { }

    public virtual void Setup(ItemDataBlock data) => ItemDataBlock = data;
    public virtual void OnDespawn() { }
}

public class ItemEquippable : Item
{
    public PlayerAgent Owner;

    public ItemEquippable() { }
    public ItemEquippable(IntPtr pointer) : base(pointer) { }

    public FirstPersonItemHolder FPItemHolder => Owner.FPItemHolder;
    public string PublicName => ItemDataBlock.publicName;
}

public interface ISyncedItem
{
    Item GetItem();
}

public class ItemReplicator
{
    public Item Item;
}

public class ItemReplicationWrapper : ISyncedItem
{
    public ItemReplicator Replicator;

    public Item GetItem() => Replicator.Item;
}

public enum ItemMode { ProjectileSyncedMaster }

public static class ItemReplicationManager
{
    public class delItemCallback
    {
        private Action<ISyncedItem, PlayerAgent> m_action;

        public static implicit operator delItemCallback(Action<ISyncedItem, PlayerAgent> action) => new() { m_action = action };

        public void Invoke(ISyncedItem item, PlayerAgent owner) => m_action(item, owner);
    }

    /// <summary>The item prefab of each item ID, as a level's assets give them.</summary>
    public static readonly Dictionary<uint, GameObject> ItemPrefabs = new();

    /// <summary>Spawns the item of that ID, moving at the velocity, and hands it to the callback.</summary>
    public static void ThrowItem(pItemData data, delItemCallback callback, ItemMode mode, Vector3 position, Quaternion rotation, Vector3 velocity, Vector3 throwPosition, AIG_CourseNode courseNode, PlayerAgent player)
    {
        var copy = Object.Instantiate(ItemPrefabs[data.itemID_gearCRC], null);
        copy.transform.position = position;
        copy.transform.rotation = rotation;
        copy.GetComponent<Rigidbody>().velocity = velocity;
        var item = copy.GetComponent<ItemEquippable>();
        item.Owner = player;
        item.ReplicationWrapper = new ItemReplicationWrapper { Replicator = new ItemReplicator { Item = item } };
        callback.Invoke(item.ReplicationWrapper, player);
    }

    public static void DeSpawn(ItemReplicator replicator)
    {
        replicator.Item.OnDespawn();
        Object.Destroy(replicator.Item.gameObject);
    }
}

public class ProjectileBase : MonoBehaviour
{
    public int m_explosionTargetMask;
    public float m_maxDamage;
    public FX_EffectBase m_vfxHit = new(), m_vfxFire = new();
    internal Vector3 m_lastPosition;

    /// <summary>Casts along the last step on the enemy projectile mask; a hit ends the flight.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CheckCollision()
    {
        var step = transform.position - m_lastPosition;
        var ray = new Ray(m_lastPosition, step);
        if (Physics.Raycast(ray, out var hit, step.magnitude, LayerManager.MASK_ENEMY_PROJECTILE_COLLIDERS)) Collision(ray, hit);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Collision(Ray ray, RaycastHit hit) => Object.Destroy(gameObject);
}

public class ProjectileTargeting : ProjectileBase
{
    public float Speed, LightRange;
    public Color LightColor;

    /// <summary>Flies straight ahead at its speed.</summary>
    public void Update()
    {
        m_lastPosition = transform.position;
        transform.position += transform.forward * (Speed * Time.deltaTime);
        CheckCollision();
    }
}

public class ProjectileManager
{
    public struct pFireTargeting
    {
        public ProjectileType type;
        public Vector3 position, forward;
        public int burstSize;
        public float burstDelay;
    }

    public static ProjectileManager Current = new();
    /// <summary>The object of the projectile made last.</summary>
    public static GameObject s_tempGO;

    public static void WantToFireTargeting(ProjectileType type, Agent target, Vector3 pos, Vector3 dir, int burstSize, float burstDelay) =>
        Current.DoFireTargeting(new pFireTargeting { type = type, position = pos, forward = dir, burstSize = burstSize, burstDelay = burstDelay });

    /// <summary>The master's path: makes the projectile with its type's speed, damage and light.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoFireTargeting(pFireTargeting data)
    {
        s_tempGO = new GameObject("Projectile_" + data.type);
        s_tempGO.transform.position = data.position;
        s_tempGO.transform.forward = data.forward;
        var projectile = s_tempGO.AddComponent<ProjectileTargeting>();
        int size = (int)data.type + 1;
        projectile.Speed = 20f / size;
        projectile.m_maxDamage = 5f * size;
        projectile.LightRange = size;
        projectile.LightColor = new Color(1f, 0.2f, 0.2f);
    }
}

public class PLOC_Base
{
    public PlayerAgent m_owner;

    public PLOC_Base(PlayerAgent owner)
    {
        m_owner = owner;
    }
}

public class PLOC_Run : PLOC_Base
{
    public PLOC_Run(PlayerAgent owner) : base(owner) { }

    /// <summary>Running lowers the item.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Enter()
    {
        if (m_owner.FPItemHolder != null) m_owner.FPItemHolder.ItemDownTrigger = true;
        m_owner.Locomotion.IsRunning = true;
    }
}

public class PLOC_Fall : PLOC_Base
{
    public PLOC_Fall(PlayerAgent owner) : base(owner) { }

    /// <summary>Falling lowers the item, and the run goes on.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Enter()
    {
        if (m_owner.FPItemHolder != null) m_owner.FPItemHolder.ItemDownTrigger = true;
        m_owner.Locomotion.IsRunning = true;
    }
}
