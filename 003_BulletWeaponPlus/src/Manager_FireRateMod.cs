/*
 * Changes a weapon's fire rate as it shoots by rewriting the archetype's ShotDelay on each fired
 * bullet, then easing it back each frame while the weapon is not firing.
 */
using UnityEngine;

namespace BulletWeaponPlus {
    public class Manager_FireRateMod : MonoBehaviour {
        public Manager_FireRateMod(System.IntPtr ptr) : base(ptr) { }

        public BulletWeaponPlus m_BWP;
        public FireRateModifierSettings m_FireRateSettings;
        public float m_DefaultShotDelay;

        public Manager_FireRateMod Setup(BulletWeaponPlus bwp) {
            m_BWP = bwp;
            m_FireRateSettings = bwp.m_AdvancedArchetype.FireRateSettings;
            // The recovery target is captured once here, so Setup must run before any shot changes
            // ShotDelay.
            m_DefaultShotDelay = bwp.Archetype.m_archetypeData.ShotDelay;

            bwp.a_OnBulletFire += OnFire;

            return this;
        }

        public void Update() {
            if (m_BWP.Archetype.m_firing || ShotDelay == m_DefaultShotDelay) { return; }
            ShotDelay = Mathf.Lerp(ShotDelay, m_DefaultShotDelay, m_FireRateSettings.ShotDelayRecoveryRate);
        }

        public void OnFire() {
            // Example: a delay of 0.1, a change of -0.02 and bounds of 0.05 to 0.2 give 0.08;
            // repeated shots stop at 0.05.
            ShotDelay = Mathf.Clamp(ShotDelay + m_FireRateSettings.ShotDelayChangePerShot, m_FireRateSettings.ShotDelayLowerBounds, m_FireRateSettings.ShotDelayUpperBounds);
        }

        public float ShotDelay {
            get { return m_BWP.Archetype.m_archetypeData.ShotDelay; }
            set { m_BWP.Archetype.m_archetypeData.ShotDelay = value; }
        }
    }
}
