/*
 * Throws an item as a projectile on each shot, on the master only. FireBullet aims using the base
 * raycast setup plus angle offsets and random spread, picks one item ID at random from the
 * configured list, and asks ItemReplicationManager to throw it from the muzzle. The spawn callback
 * passes this weapon to the resulting PhysicsProjectile so it can use the weapon's settings.
 */
using Player;

namespace BulletWeaponPlus
{
    public class BulletWeaponPlus_Throwable : BulletWeaponPlus
    {
        public BulletWeaponPlus_Throwable(IntPtr value) : base(value) { }

        public override event Action a_OnBulletFire;

        public override void FireBullet(Gear.BulletWeapon instance, float inaccuracy, int index)
        {
            if (!SNet.IsMaster) return;
            SetupRaycast(instance, inaccuracy, index);

            // Aim adjustments happen here, after SetupRaycast: yaw around the muzzle's up axis,
            // then pitch around its right axis, then a random spread in degrees within a circle of
            // radius randomSpread.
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
                var randVec = Random.insideUnitCircle;
                randVec *= m_LocalRayData.randomSpread;
                m_LocalRayData.fireDir = Quaternion.AngleAxis(randVec.x, instance.MuzzleAlign.transform.up) * m_LocalRayData.fireDir;
                m_LocalRayData.fireDir = Quaternion.AngleAxis(randVec.y, instance.MuzzleAlign.transform.right) * m_LocalRayData.fireDir;
            }

            pItemData itemData = new pItemData();
            itemData.itemID_gearCRC = m_AdvancedArchetype.ThrowingWeaponSettings.ItemIDs[m_Rand.Next(m_AdvancedArchetype.ThrowingWeaponSettings.ItemIDs.Count)];

            // Normalizing makes the launch speed equal ThrowingWeaponSettings.Velocity whatever
            // the length of fireDir.
            Vector3 fireVelocity = m_LocalRayData.fireDir.normalized;

            ItemReplicationManager.ThrowItem(
                itemData,
                (ItemReplicationManager.delItemCallback)new Action<ISyncedItem, PlayerAgent>((item, owner) =>
                {
                    // should bulletweaponplus already be the datablock and bulletshot implementation?
                    // that'd eliminate most of the overhead of having two weapons continuously attached while firing
                    // and just shooting 0 dmg bullets to hit registration for the other :')
                    var p = item.GetItem().TryCast<PhysicsProjectile>();
                    // Only items that cast to PhysicsProjectile are linked back to this weapon;
                    // other item types are thrown without that setup.
                    if (p != null) p.BWP_Setup(this);
                }),
                ItemMode.ProjectileSyncedMaster,
                instance.MuzzleAlign.position,
                Quaternion.LookRotation(m_LocalRayData.fireDir),
                fireVelocity * m_AdvancedArchetype.ThrowingWeaponSettings.Velocity,
                instance.MuzzleAlign.position,
                m_Owner.CourseNode,
                m_Owner
            );
            // Raised right after the throw is requested, so listeners only see it on the master.
            a_OnBulletFire?.Invoke();
        }
    }
}
