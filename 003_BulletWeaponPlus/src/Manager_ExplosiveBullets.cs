/*
 * Turns bullet hits into explosions. Setup binds the component to its weapon wrapper and owner,
 * chooses which layers the blast can damage, and subscribes DoExplode to the wrapper's hit event.
 * Each reported hit position then plays the detonation sound and flashes a temporary point light.
 * On the master only, it also applies area damage.
 */
using FX_EffectSystem;

namespace BulletWeaponPlus
{
    public class Manager_ExplosiveBullets : MonoBehaviour
    {
        public BulletWeaponPlus m_BWP;
        public Gear.BulletWeapon m_Weapon;
        public Player.PlayerAgent m_Owner;
        public BulletExplosionSettings m_ExplosionSettings;
        public int m_ExplosionBlockerMask;
        public int m_ExplosionTargetMask;

        public Manager_ExplosiveBullets(IntPtr value) : base(value) { }

        /// <summary>
        /// Must run before hits are expected, because DoExplode is only called once it is
        /// subscribed here. m_Weapon is taken from the same GameObject, and returning this lets the
        /// call be chained.
        /// </summary>
        public Manager_ExplosiveBullets Setup(BulletWeaponPlus bwp, Player.PlayerAgent owner)
        {
            m_BWP = bwp;
            m_Weapon = GetComponent<Gear.BulletWeapon>();
            m_Owner = owner;
            // With friendly fire on, the blast uses the full explosion target mask; otherwise it
            // uses the enemy-only mask.
            if (bwp.m_AdvancedArchetype.ExplosiveBullets.FriendlyFireEnabled)  m_ExplosionTargetMask = LayerManager.MASK_EXPLOSION_TARGETS;
            else m_ExplosionTargetMask = LayerManager.MASK_ENEMY_EXPLOSION_TARGETS;
            m_ExplosionBlockerMask = LayerManager.MASK_EXPLOSION_BLOCKERS;
            m_ExplosionSettings = bwp.m_AdvancedArchetype.ExplosiveBullets;
            bwp.a_OnBulletHit += new Action<Vector3>(DoExplode);
            return this;
        }

        public void DoExplode(Vector3 position)
        {
            m_Weapon.Sound.Post(m_ExplosionSettings.AudioEventOnDetonate, position);

            var color = new Color()
            {
                r = m_ExplosionSettings.VFX.Red,
                g = m_ExplosionSettings.VFX.Green,
                b = m_ExplosionSettings.VFX.Blue,
                a = m_ExplosionSettings.VFX.Alpha
            };

            // The lifetime in seconds is passed on as milliseconds to Task.Delay; for example 0.5
            // gives 500.
            var lifeTime = Mathf.CeilToInt(m_ExplosionSettings.VFX.Lifetime * 1000f);

            // LightFlash is started without being awaited, so DoExplode carries on at once while
            // the light stays on for lifeTime milliseconds. CeilToInt rounds up, so 0.0123 s
            // becomes 13 ms.
            LightFlash(position,
                color,
                m_ExplosionSettings.VFX.Radius,
                m_ExplosionSettings.VFX.Intensity,
                lifeTime
            );

            // Damage runs only on the master. The ragdoll flag is true only when RagdollForce is
            // above zero.
            if (SNet.IsMaster) DamageUtil.DoExplosionDamage(
                position,
                m_ExplosionSettings.Radius,
                m_ExplosionSettings.Damage,
                m_ExplosionTargetMask,
                m_ExplosionBlockerMask,
                m_ExplosionSettings.RagdollForce > 0.0f,
                m_ExplosionSettings.RagdollForce
                );
        }

        private static async Task LightFlash(Vector3 pos, Color color, float radius, float intensity, int lifetime)
        {
            FX_PointLight pointLight = null;
            // If no light can be allocated, the flash is skipped and nothing needs releasing.
            if (!FX_Manager.TryAllocateFXLight(ref pointLight, false)) return;
            pointLight.SetColor(color);
            pointLight.SetRange(radius);
            pointLight.m_intensity = intensity;
            pointLight.m_position = pos;
            pointLight.m_isOn = true;
            pointLight.UpdateData();
            pointLight.UpdateTransform();
            await Task.Delay(lifetime);
            FX_Manager.DeallocateFXLight(pointLight);
        }
    }
}
