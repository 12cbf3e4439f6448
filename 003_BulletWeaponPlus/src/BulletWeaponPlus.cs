/*
 * Replaces a bullet weapon's firing logic with one that is driven by per-archetype advanced
 * settings. OnGearSpawnComplete rebuilds the weapon's runtime fields and calls
 * SetupAdvancedArchetype, which loads the settings (or builds defaults), attaches optional manager
 * components and precomputes the pellet angle step. Fire then runs FireBullet once per pellet.
 * FireBullet gets a fresh ray from SetupRaycast and either casts it once or hands it to Pierce.
 * Ray state moves between the static Weapon.s_weaponRayData and the per-instance m_LocalRayData,
 * and the two events let the attached managers react to each shot and each hit.
 */
using Gear;
using HarmonyLib;
using BulletWeaponPlus;
using System;
using Player;
using Enemies;
using UnhollowerBaseLib.Attributes;
using SNetwork;
using FX_EffectSystem;
using AIGraph;
using UnityEngine;
using Agents;
using System.Runtime.CompilerServices;
using GameData;
using Weapon = Gear.Weapon;

namespace BulletWeaponPlus
{
    public class BulletWeaponPlus : MonoBehaviour
    {

        /// <summary>
        /// Passes the native object pointer to the base MonoBehaviour, as injected Il2Cpp component
        /// types need.
        /// </summary>
        public BulletWeaponPlus(IntPtr value) : base(value)
        {

        }
        #region Events
        /// <summary>
        /// Raised with the world hit point after every hit from a single cast, after every hit in
        /// Pierce, and through Invoke_a_OnBulletHit.
        /// </summary>
        public virtual event Action<Vector3> a_OnBulletHit;
        /// <summary>
        /// Raised once per pellet at the end of FireBullet, so a shotgun shot raises it once for
        /// each pellet; the silencer manager subscribes here.
        /// </summary>
        public virtual event Action a_OnBulletFire;
        #endregion
        #region vars
        public PlayerAgent m_Owner;

        public BulletWeapon m_Weapon;

        public bool m_IsBot = false;

        /// <summary>
        /// Per-instance copy of the ray data; CastWeaponRay updates it by ref, and it is copied
        /// back to the static field so the tracer reads the final fire direction.
        /// </summary>
        public Weapon.WeaponHitData m_LocalRayData;

        public AdvancedArchetypeSettings m_AdvancedArchetype;
        public AdvancedArchetypeDatablock m_AdvancedArchetypeDB;

        /// <summary>
        /// Angle step in radians between pellets on the cone ring; set in OnGearSpawnComplete and
        /// multiplied by the pellet index in SetupRaycast.
        /// </summary>
        public float m_segmentSize;

        public Manager_FireRateMod m_FireRateModifier;

        public Manager_WeaponSilencer m_Silencer;

        public Manager_ExplosiveBullets m_ExplosiveBullets;

        public struct ShooterPelletData
        {
            public float Damage;
            public float SpeedMulti;

            public bool OverrideLight;
            public Color LightColor;
            public float LightRange;

            public bool OverrideSpeed;
            public float Speed;
        }
        public static ShooterPelletData s_TempPelletData = new ShooterPelletData();
        public static float s_TempStealthMulti = 0;

        public System.Random m_Rand = new System.Random();
        #endregion
        #region Public Methods

        /// <summary>
        /// True only when the owner is the local player's agent; bots and remote players give
        /// false, which sends them down the muzzle-based paths.
        /// </summary>
        public bool OwnedByLocalPlayer
        {
            get
            {
                var lp = PlayerManager.GetLocalPlayerAgent();
                return m_Owner == lp;
            }
        }
        /// <summary>
        /// Reads through m_Weapon, which stays unset until OnGearSpawnComplete has run.
        /// </summary>
        public BulletWeaponArchetype Archetype { get { return m_Weapon.m_archeType; } }
        public virtual void Fire(BulletWeapon instance, bool resetRecoilSimilarity = true)
        {
            // Takes the owner from the weapon when SetupAdvancedArchetype has not set it yet.
            if (m_Owner == null)
            {
                m_Owner = instance.Owner;
            }
            m_IsBot = m_Owner.Owner.IsBot;

            // Computed before m_lastFireTime is updated, so the cooldown test in GetInaccuracy
            // measures the time since the previous shot.
            var inaccuracy = GetInaccuracy(instance);

            instance.m_lastFireTime = Clock.Time;
            if (m_Owner.IsLocallyOwned)
            {
                PlayerAgent.LastLocalShotFiredTime = instance.m_lastFireTime;
            }

            // When shotgun mode is disabled or the count is below 1, the count is forced to 1. The
            // value is written into the settings object, so the change persists for later shots.
            if(m_AdvancedArchetype.ShotgunSettings.ShotgunBulletCount < 1 || !m_AdvancedArchetype.ShotgunSettings.Enabled)
            {
                m_AdvancedArchetype.ShotgunSettings.ShotgunBulletCount = 1;
            }
            // Index 0 is the centre pellet; SetupRaycast places higher indices around the cone
            // ring.
            for (int i = 0; i < m_AdvancedArchetype.ShotgunSettings.ShotgunBulletCount; i++)
            {
                FireBullet(instance, inaccuracy, i);
            }

            MuzzleFlash(instance);
            RotatingCylinder(instance);
            ShellCasing(instance);

            instance.ApplyRecoil(resetRecoilSimilarity);
            instance.TriggerFireAnimationSequence();
            // Only one round is spent per trigger pull, whatever the pellet count.
            instance.m_clip--;
            // Reloads after every shot, so the magazine refills right away.
            if (m_AdvancedArchetype.UnlimitedMagazine)
            {
                m_Owner.Inventory.DoReload();
            }
            instance.UpdateAmmoStatus();
            // The local owner syncs the fired bullet and plays the part animations; any other
            // owner gets per-fire-mode audio instead.
            if (OwnedByLocalPlayer)
            {
                m_Owner.Sync.RegisterFiredBullets(1);
                instance.FPItemHolder.DontRelax();
                for (int i = 0; i < instance.m_itemPartAnimators.Count; i++)
                {
                    instance.m_itemPartAnimators[i].CrossFadeInFixedTime("Fire", 0f, 0);
                }
            }
            else
            {
                instance.m_lastFireTime = Clock.Time;
                switch (instance.ArchetypeData.FireMode)
                {
                    case eWeaponFireMode.SemiAuto:
                        instance.TriggerSingleFireAudio();
                        break;
                    case eWeaponFireMode.Burst:
                        instance.TriggerSyncedBurstFirePerShotAudio();
                        break;
                    case eWeaponFireMode.Auto:
                        instance.TriggerSyncedAutoFirePerShotAudio();
                        break;
                    case eWeaponFireMode.SemiBurst:
                        instance.TriggerSingleFireAudio();
                        break;
                }
            }
            // Without a silencer the owner's noise is set to Test; with one, the noise field is
            // left alone and Manager_WeaponSilencer raises enemy alerts instead.
            if(m_Silencer == null)
            {
                m_Owner.Noise = PlayerAgent.NoiseType.Test;
            }

        }

        [HideFromIl2Cpp]
        public virtual float GetInaccuracy(BulletWeapon instance)
        {
            if(!OwnedByLocalPlayer)
            {
                return 0.0f;
            }
            var result = instance.FPItemHolder.ItemAimTrigger ? instance.ArchetypeData.AimSpread : instance.ArchetypeData.HipFireSpread;
            if (Clock.Time - instance.m_lastFireTime > instance.m_fireRecoilCooldown)
            {
                result *= 0.2f;
            }
            return result;
        }

        [HideFromIl2Cpp]
        public virtual void SetupRaycast(BulletWeapon instance, float inaccuracy, int index)
        {
            Weapon.s_weaponRayData = new Weapon.WeaponHitData();
            Weapon.s_weaponRayData.maxRayDist = instance.MaxRayDist;
            Vector3 fireOrigin;
            // Bots aim from the muzzle along their target look direction; the local player aims
            // from the camera toward its ray point; remote players use the muzzle's forward axis.
            if (m_IsBot)
            {
                fireOrigin = instance.MuzzleAlign.position;
                Weapon.s_weaponRayData.fireDir = m_Owner.TargetLookDir;
            }
            else
            {
                if (OwnedByLocalPlayer)
                {
                    fireOrigin = m_Owner.FPSCamera.Position;
                    Weapon.s_weaponRayData.fireDir = (m_Owner.FPSCamera.CameraRayPos - fireOrigin).normalized;
                }
                else if (!OwnedByLocalPlayer)
                {
                    fireOrigin = instance.MuzzleAlign.position;
                    Weapon.s_weaponRayData.fireDir = instance.MuzzleAlign.forward;
                }
            }

            Weapon.s_weaponRayData.owner = m_Owner;
            Weapon.s_weaponRayData.damage = instance.ArchetypeData.Damage;
            Weapon.s_weaponRayData.staggerMulti = instance.ArchetypeData.StaggerDamageMulti;
            Weapon.s_weaponRayData.precisionMulti = instance.ArchetypeData.PrecisionDamageMulti;
            Weapon.s_weaponRayData.damageFalloff = instance.ArchetypeData.DamageFalloff;
            // Spread adds the shooter's inaccuracy to the shotgun spread and is applied to every
            // pellet.
            Weapon.s_weaponRayData.randomSpread = inaccuracy + m_AdvancedArchetype.ShotgunSettings.ShotgunBulletSpread;

            // Outer pellets sit on a circle whose radius is the cone size. With 5 pellets the step
            // is 90 degrees, so index 1 gets offset (0, cone) and index 4 gets (cone, 0) at 360
            // degrees; index 0 stays centred.
            var l_segmentSize = m_segmentSize * index;
            if (index > 0)
            {
                Weapon.s_weaponRayData.angOffsetX += m_AdvancedArchetype.ShotgunSettings.ShotgunConeSize * Mathf.Cos(l_segmentSize);
                Weapon.s_weaponRayData.angOffsetY += m_AdvancedArchetype.ShotgunSettings.ShotgunConeSize * Mathf.Sin(l_segmentSize);
            }
            m_LocalRayData = Weapon.s_weaponRayData;
        }

        [HideFromIl2Cpp]
        public virtual void FireBullet(BulletWeapon instance, float inaccuracy, int index)
        {
            SetupRaycast(instance, inaccuracy, index);
            Transform aimTrans;

            if (!OwnedByLocalPlayer)
            {
                aimTrans = instance.MuzzleAlign;
            }
            else
            {
                aimTrans = m_Owner.FPSCamera.transform;
            }
            // Hits are reported as owner or host bullets for the local player and for bots.
            var isOwnerOrHostBullet = OwnedByLocalPlayer || m_IsBot;
            FX_EffectBase_Poolable tracerPB = BulletWeapon.s_tracerPool.AquireEffect();
            // Piercing runs only for the local owner; everyone else does a single cast.
            if (instance.ArchetypeData.PiercingBullets && OwnedByLocalPlayer)
            {
                Pierce(instance, aimTrans.position);
            }
            else
            {
                if (Weapon.CastWeaponRay(aimTrans, ref m_LocalRayData, aimTrans.position))
                {
                    BulletWeapon.BulletHit(m_LocalRayData, isOwnerOrHostBullet);
                    FX_Manager.EffectTargetPosition = m_LocalRayData.rayHit.point;
                    Weapon.s_weaponRayData = m_LocalRayData;
                    a_OnBulletHit?.Invoke(m_LocalRayData.rayHit.point);
                }
                else
                {
                    // On a miss the effect aims at the camera ray point for the local owner;
                    // otherwise it aims 20 units along the fire direction from the muzzle.
                    if (OwnedByLocalPlayer)
                    {
                        FX_Manager.EffectTargetPosition = m_Owner.FPSCamera.CameraRayPos;
                    }
                    else
                    {
                        FX_Manager.EffectTargetPosition = instance.MuzzleAlign.position + m_LocalRayData.fireDir * 20f;
                    }                    
                }
            }
            FX_Manager.PlayLocalVersion = false;
            // The tracer always starts at the muzzle and follows the fire direction left in the
            // static ray data.
            tracerPB.Play(null, instance.MuzzleAlign.position, Quaternion.LookRotation(Weapon.s_weaponRayData.fireDir));

            a_OnBulletFire?.Invoke();
        }

        [HideFromIl2Cpp]
        public void Pierce(BulletWeapon instance, Vector3 pos)
        {
            instance.m_damageSearchID += 1U;
            var count = 0;
            var totalDist = 0.0f;
            var stopBullet = false;
            // Stops at the first non-enemy, non-synced-player surface, at a miss, at the pierce
            // count limit, or when the remaining ray distance runs out.
            while (!stopBullet && count < instance.ArchetypeData.PiercingDamageCountLimit && Weapon.s_weaponRayData.maxRayDist > 0.0f)
            {
                if (Weapon.CastWeaponRay(m_Owner.FPSCamera.gameObject.transform, ref m_LocalRayData, pos))
                {
                    var go = m_LocalRayData.rayHit.collider.gameObject;
                    L.Error(LayerMask.LayerToName(go.layer));
                    if (go.layer != LayerMask.NameToLayer("EnemyDamagable") &&
                        go.layer != LayerMask.NameToLayer("PlayerSynced"))
                    {
                        stopBullet = true;
                    }

                    FX_Manager.EffectTargetPosition = m_LocalRayData.rayHit.point;
                    // The next cast starts 0.1 units past the hit along the fire direction, so it
                    // does not strike the same collider again.
                    pos = m_LocalRayData.rayHit.point + m_LocalRayData.fireDir * 0.1f;
                    BulletWeapon.BulletHit(m_LocalRayData, true, totalDist, instance.m_damageSearchID);
                    // Accumulated travel is passed to later hits, and the remaining distance
                    // shrinks by the same amount: with a 100 max and hits at 10 and 15, 75 is
                    // left.
                    totalDist += m_LocalRayData.rayHit.distance;
                    m_LocalRayData.maxRayDist -= m_LocalRayData.rayHit.distance;
                    a_OnBulletHit?.Invoke(m_LocalRayData.rayHit.point);
                }
                else
                {
                    stopBullet = true;
                    FX_Manager.EffectTargetPosition = m_Owner.FPSCamera.CameraRayPos;
                }
                // Copied back each pass, so the loop condition, which reads the static maxRayDist,
                // sees the reduced distance.
                Weapon.s_weaponRayData = m_LocalRayData;
                count++;
            }
        }


        [HideFromIl2Cpp]
        public virtual void MuzzleFlash(BulletWeapon instance)
        {
            var mf = instance.m_muzzleFlash;
            if (mf != null)
                mf.Play();
        }

        [HideFromIl2Cpp]
        public virtual void RotatingCylinder(BulletWeapon instance)
        {
            if (!OwnedByLocalPlayer)
            {
                return;
            }

            if (instance.m_rotatingCylinder != null)
            {
                if (instance.m_cylinderRotationCoroutineScript == null)
                {
                    instance.m_cylinderRotationCoroutineScript = instance.m_rotatingCylinder.GetComponent<CylinderRotationCoroutine>();
                }
                float num = 360f / instance.ClipSize;
                instance.m_cylinderRotationCoroutineScript.RotationAngle = Quaternion.Euler(0f, num, 0f);
            }
        }

        [HideFromIl2Cpp]
        public virtual void ShellCasing(BulletWeapon instance)
        {
            if (instance.ShellCasingData != null && instance.ShellCasingData.ShellCasingType != ShellTypes.INVALID)
            {
                if (m_Owner.IsLocallyOwned)
                {
                    WeaponShellManager.RegisterFPSShellEject(instance.ShellCasingData.ShellCasingType, instance.ShellEjectAlign);
                }
                else
                {
                    WeaponShellManager.EjectShell(instance.ShellCasingData.ShellCasingType, instance.ShellEjectAlign.position, instance.ShellEjectAlign.rotation, instance.ShellEjectAlign.forward);
                }
            }
        }

        /// <summary>
        /// Rebuilds the weapon's archetype, recoil springs and sound players, then looks up the
        /// align transforms by the names in the item datablock. SetupAdvancedArchetype must run
        /// before m_segmentSize because the step reads its settings: 9 pellets give 8 outer
        /// positions, 45 degrees, about 0.785 rad.
        /// </summary>
        public virtual void OnGearSpawnComplete(BulletWeapon instance)
        {
            m_Weapon = instance;

            instance.m_archeType = new BulletWeaponArchetype(instance.ArchetypeData);
            instance.RecoilData = new GameData.RecoilDataBlock();
            instance.m_recoilPosOffset = new SpringVector3();
            instance.m_recoilRotOffset = new SpringVector3();
            instance._Sound_k__BackingField = new CellSoundPlayer();
            instance.Sound = new CellSoundPlayer();
            instance.m_gearSpawnComplete = true;

            if (instance.AttachedFlashlight != null)
            {
                instance.AttachedFlashlight.SetEnabled(false);
            }
            instance.SightLookAlign = instance.transform.FindChildRecursive(instance.ItemDataBlock.SightLookAlign);
            instance.MuzzleAlign = instance.transform.FindChildRecursive(instance.ItemDataBlock.MuzzleAlign);
            instance.BackpackAlign = instance.transform.FindChildRecursive(instance.ItemDataBlock.BackpackAlign);
            instance.SetupAudioEvents();
            instance.SetupArchetype();
            SetupAdvancedArchetype(instance);
            instance.SetupEffects();

            // Angle step between outer pellets, from the pellet count that Fire uses minus the
            // centre pellet.
            m_segmentSize = MathUtil.DegreeToRadian(360f / (m_AdvancedArchetype.ShotgunSettings.ShotgunBulletCount - 1f));


            // Logs the archetype's runtime type name through the error channel.
            L.Error(instance.m_archeType.GetType().ToString());

        }

        [HideFromIl2Cpp]
        public virtual void SetupAdvancedArchetype(BulletWeapon instance)
        {
            // Loads settings by archetype persistent ID. When none exist, the defaults copy only
            // the shotgun spread and cone size from the base archetype.
            m_Owner = instance.Owner;
            if (!CustomDatablockManager.Settings.TryGetValue(instance.ArchetypeData.persistentID, out m_AdvancedArchetypeDB ))
            {
                L.Error($"Failed to find an advanced archetype for {instance.ArchetypeName} ID: {instance.ArchetypeData.persistentID}. Generating a default AdvancedArchetype");
                m_AdvancedArchetypeDB = new AdvancedArchetypeDatablock()
                {
                    InternalName = instance.ArchetypeName,
                    ArchetypeID = instance.ArchetypeData.persistentID,
                    InternalEnabled = true,
                    AdvancedArchetype = new AdvancedArchetypeSettings()
                    {
                        ShotgunSettings = new ShotgunSettings()
                        {
                            ShotgunBulletSpread = instance.ArchetypeData.ShotgunBulletSpread,
                            ShotgunConeSize = instance.ArchetypeData.ShotgunConeSize
                        }
                    }
                };
            }
            m_AdvancedArchetype = m_AdvancedArchetypeDB.AdvancedArchetype;

            // Each enabled feature adds its manager to this same GameObject and passes this
            // component in, which lets the manager hook its events.
            if (m_AdvancedArchetype.ExplosiveBullets.Enabled)
            {
                m_ExplosiveBullets = gameObject.AddComponent<Manager_ExplosiveBullets>().Setup(this, m_Owner);
            }

            if (m_AdvancedArchetype.FireRateSettings.Enabled)
            {
                m_FireRateModifier = gameObject.AddComponent<Manager_FireRateMod>().Setup(this);
            }

            if (m_AdvancedArchetype.SilencerSettings.Enabled)
            {
                m_Silencer = gameObject.AddComponent<Manager_WeaponSilencer>().Setup(this, m_Owner);
            }

            // Derives the cost per bullet from the first player datablock's cap for the weapon's
            // slot. A cap of 460 with a capacity of 230 gives a cost of 2, so a full reserve holds
            // 230 bullets. Other slots leave the cap at 0.
            if (m_AdvancedArchetype.OverrideReserveAmmoCapacity)
            {
                var max = 0.0f;
                var ps = PlayerDataBlock.GetAllBlocks();
                switch (instance.ItemDataBlock.inventorySlot)
                {
                    case InventorySlot.GearStandard:
                        max = ps[0].AmmoStandardMaxCap;
                        break;
                    case InventorySlot.GearSpecial:
                        max = ps[0].AmmoSpecialMaxCap;
                        break;
                    case InventorySlot.GearClass:
                        max = ps[0].AmmoClassMaxCap;
                        break;
                    default:
                        break;
                }
                instance.ArchetypeData.CostOfBullet = max / ((float)m_AdvancedArchetype.ReserveAmmoCapacity);
            }
        }

        /// <summary>
        /// Public raisers let other classes trigger these events, which C# only allows to be
        /// invoked inside the declaring class.
        /// </summary>
        public void Invoke_a_OnBulletHit(Vector3 pos)
        {
            a_OnBulletHit?.Invoke(pos);
        }
        public void Invoke_a_OnBulletFire()
        {
            a_OnBulletFire?.Invoke();
        }
    }
    #endregion
}
