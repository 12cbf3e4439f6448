/*
 * Plain settings classes that System.Text.Json fills from AdvancedArchetype.json through
 * CustomDatablockManager, with one AdvancedArchetypeSettings per datablock. Each property has a
 * public setter so the serializer can write it. The initializers supply the values used when a key
 * is absent from the JSON. Nested sections are created eagerly with new(), so a datablock that
 * omits a section still gets a non-null object holding default values.
 */
using ChainedPuzzles;
using System.Collections.Generic;

namespace BulletWeaponPlus {
    /// <summary>
    /// Patch.OnGearSpawnComplete chooses the component by BulletType: Beam, ThrowingWeapon and
    /// Shooter each get their own subclass, and any other value gets the base BulletWeaponPlus.
    /// </summary>
    public class AdvancedArchetypeSettings {
        // Mods "to" and "of" the weapon
        public eBulletType BulletType { get; set; }
        public bool UnlimitedMagazine { get; set; }
        public int ReserveAmmoCapacity { get; set; }
        /// <summary>
        /// Defaults to true, unlike the other flags in this class, which default to false.
        /// </summary>
        public bool OverrideReserveAmmoCapacity { get; set; } = true;

        // Shotgun settings
        public ShotgunSettings ShotgunSettings { get; set; } = new();

        // Beam settings
        public BeamSettings BeamSettings { get; set; } = new();

        // ShooterBullet's projectile settings
        public ShooterBulletSettings ShooterBulletSettings { get; set; } = new();

        // Throwing weapon specific settings;
        public ThrowingWeaponSettings ThrowingWeaponSettings { get; set; } = new();

        // Misc modifiers and settings 
        public FireRateModifierSettings FireRateSettings { get; set; } = new();
        public WeaponSilencerSettings SilencerSettings { get; set; } = new();
        public BulletExplosionSettings ExplosiveBullets { get; set; } = new();
    }

    /// <summary>
    /// Manager_FireRateMod reads these settings. Each shot adds ShotDelayChangePerShot to the shot
    /// delay and clamps the result to the two bounds. While the weapon is not firing, the delay is
    /// lerped back to the archetype's original value, using ShotDelayRecoveryRate as the per-frame
    /// lerp factor, so 1 restores it in one frame and 0 never does.
    /// </summary>
    public class FireRateModifierSettings {
        public bool Enabled { get; set; }

        public float ShotDelayChangePerShot { get; set; }

        public float ShotDelayLowerBounds { get; set; }

        public float ShotDelayUpperBounds { get; set; }

        public float ShotDelayRecoveryRate { get; set; }
    }

    public class ShotgunSettings {
        public bool Enabled { get; set; }

        public int ShotgunBulletCount { get; set; }

        public float ShotgunBulletSpread { get; set; }

        public float ShotgunConeSize { get; set; }
    }

    public class ThrowingWeaponSettings {
        /// <summary>
        /// A JSON array for ItemIDs replaces this one-element default list; it is not appended to
        /// it.
        /// </summary>
        public List<uint> ItemIDs { get; set; } = new() { 0 };

        public float Velocity { get; set; } = 10f;
    }

    public class BeamSettings {
        public float Radius { get; set; } = 1f;

        public float Length { get; set; } = 100f;

        public bool EnemyPenetration { get; set; } = true;

        public bool WorldPenetration { get; set; } = false;

        public JsonColor StartColor { get; set; } = new JsonColor(1, 1, 1, 1);
        public JsonColor EndColor { get; set; } = new JsonColor(1, 1, 1, 1);

        public float VFXIntensity { get; set; } = 1f;
        public float VFXLifeTime { get; set; } = 0.1f;
    }

    public class ShooterBulletSettings {
        public List<ProjectileType> Projectile { get; set; } = new() { ProjectileType.TargetingSmall };

        public float SpeedMultiplier { get; set; } = 1f;

        public bool OverrideProjectileLightSettings { get; set; } = false;

        public JsonColor LightColor { get; set; } = new JsonColor(1, 1, 1, 1);

        public float LightRange { get; set; } = 3f;

        public bool DirectlyOverrideSpeed { get; set; } = false;

        public float SpeedOverride { get; set; } = 5f;
    }

    public class WeaponSilencerSettings {
        public bool Enabled { get; set; }

        public float EnemySoftAlertRadius { get; set; }

        public float EnemyHardAlertRadius { get; set; }
    }

    public class BulletExplosionSettings {
        public bool Enabled { get; set; }

        public uint AudioEventOnDetonate { get; set; } = 704948356;

        public VFXConfig VFX { get; set; } = new VFXConfig();

        public bool FriendlyFireEnabled { get; set; }

        public float Radius { get; set; }

        public float Damage { get; set; }

        public float RagdollForce { get; set; }
    }

    public class VFXConfig {
        public float Red { get; set; }
        public float Green { get; set; }
        public float Blue { get; set; }
        public float Alpha { get; set; }
        public float Radius { get; set; }
        public float Intensity { get; set; }
        public float Lifetime { get; set; }
    }

    public class JsonColor {
        public JsonColor(float red, float green, float blue, float alpha) {
            Red = red;
            Green = green;
            Blue = blue;
            Alpha = alpha;
        }
        /// <summary>
        /// System.Text.Json uses this parameterless constructor when deserializing and then sets
        /// the four properties; the four-argument constructor builds the defaults in code.
        /// </summary>
        public JsonColor() { }

        public float Red { get; set; }
        public float Green { get; set; }
        public float Blue { get; set; }
        public float Alpha { get; set; }
    }
}
