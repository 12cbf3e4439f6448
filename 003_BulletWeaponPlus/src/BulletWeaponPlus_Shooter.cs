/*
 * Fires game projectiles instead of hitscan bullets. Each shot first copies the damage, speed and
 * light settings from the advanced archetype into s_TempPelletData. Then, on the master only, it
 * aims the shot and asks ProjectileManager to spawn one projectile type picked at random from the
 * configured list. FireBullet relies on SetupRaycast to produce the final direction, which adds
 * fixed angle offsets and random spread on top of the base aim.
 */
using UnityEngine;
using Object = UnityEngine.Object;

namespace BulletWeaponPlus
{
    public class BulletWeaponPlus_Shooter : BulletWeaponPlus
    {
        
        private Agents.Agent agent;

        public BulletWeaponPlus_Shooter(IntPtr value) : base(value) { }

        public override void FireBullet(Gear.BulletWeapon instance, float inaccuracy, int index)
        {
            // shouldn't they be doing this in bulletweaponplus class?
            s_TempPelletData = new ShooterPelletData
            {
                // sync every single one of these or some sht
                Damage = Archetype.m_archetypeData.Damage,
                SpeedMulti = m_AdvancedArchetype.ShooterBulletSettings.SpeedMultiplier,
                OverrideLight = m_AdvancedArchetype.ShooterBulletSettings.OverrideProjectileLightSettings,
                LightColor = new Color(
                    m_AdvancedArchetype.ShooterBulletSettings.LightColor.Red,
                    m_AdvancedArchetype.ShooterBulletSettings.LightColor.Green,
                    m_AdvancedArchetype.ShooterBulletSettings.LightColor.Blue,
                    m_AdvancedArchetype.ShooterBulletSettings.LightColor.Alpha
                ),
                LightRange = m_AdvancedArchetype.ShooterBulletSettings.LightRange,
            
                OverrideSpeed = m_AdvancedArchetype.ShooterBulletSettings.DirectlyOverrideSpeed,
                Speed = m_AdvancedArchetype.ShooterBulletSettings.SpeedOverride,
            };
            
            // Clients stop once the pellet data is filled in, so only the master aims and requests
            // the projectile.
            if (!SNet.IsMaster) return;

            SetupRaycast(instance, inaccuracy, index);

            // The spawn point sits 0.25 units ahead of the muzzle along its forward axis.
            // m_Rand.Next(Count) picks the projectile type as an index from 0 to Count - 1.
            ProjectileManager.WantToFireTargeting(
                m_AdvancedArchetype.ShooterBulletSettings.Projectile[m_Rand.Next(m_AdvancedArchetype.ShooterBulletSettings.Projectile.Count)],
                agent,
                (instance.MuzzleAlign.position + (instance.MuzzleAlign.forward * 0.25f)),
                m_LocalRayData.fireDir,
                65536,
                0.0f
            );
        }

        public override void SetupRaycast(Gear.BulletWeapon instance, float inaccuracy, int index)
        {
            base.SetupRaycast(instance, inaccuracy, index);

            // Offsets are applied in order: first horizontally around the muzzle's up axis, then
            // vertically around its right axis, each rotating the already rotated direction.
            if (m_LocalRayData.angOffsetX != 0)
            {
                m_LocalRayData.fireDir = Quaternion.AngleAxis(m_LocalRayData.angOffsetX, instance.MuzzleAlign.transform.up) * m_LocalRayData.fireDir;
            }

            if (m_LocalRayData.angOffsetY != 0)
            {
                m_LocalRayData.fireDir = Quaternion.AngleAxis(m_LocalRayData.angOffsetY, instance.MuzzleAlign.transform.right) * m_LocalRayData.fireDir;
            }

            if (m_LocalRayData.randomSpread > 0)
            {
                // insideUnitCircle scaled by randomSpread gives a yaw and pitch in degrees that
                // lie inside a circle of that radius; with randomSpread 3, a sample of (0.5, -0.2)
                // becomes 1.5 degrees of yaw and -0.6 of pitch.
                var randVec = Random.insideUnitCircle;
                randVec *= m_LocalRayData.randomSpread;
                m_LocalRayData.fireDir = Quaternion.AngleAxis(randVec.x, instance.MuzzleAlign.transform.up) * m_LocalRayData.fireDir;
                m_LocalRayData.fireDir = Quaternion.AngleAxis(randVec.y, instance.MuzzleAlign.transform.right) * m_LocalRayData.fireDir;
            }
        }
    }
}
