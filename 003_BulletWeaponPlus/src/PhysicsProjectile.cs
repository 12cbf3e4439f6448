/*
 * Physics-driven thrown item, spawned as a ConsumableInstance and tied to the BulletWeaponPlus
 * that threw it. BWP_Setup must run after spawn: it stores the weapon and its throwing settings,
 * finds the Rigidbody and Collider, starts the lifespan timer and activates the object. From then
 * on, Update despawns the item through ItemReplicationManager once m_DespawnTimer passes, and
 * FixedUpdate turns the visual child along the velocity. Each collision reports the hit to the
 * weapon, damages any IDamageable and can hide the item until a new despawn deadline.
 */
using BulletWeaponPlus;
using GameData;
using GTFO.API.Components;
using System;
using UnityEngine;

namespace BulletWeaponPlus {
    public class PhysicsProjectile : ConsumableInstance {
        public PhysicsProjectile(IntPtr value) : base(value) { }

        public Rigidbody m_Rigidbody;
        public Collider m_Collider;
        public GameObject m_AttachedPrefab;

        public BulletWeaponPlus m_BWP;
        public ThrowingWeaponSettings m_Settings;

        public float m_DespawnTimer;

        #region JSON Serialized

        // Physics
        public bool m_UseGravity = true;
        public bool m_PointTowardsMotionVector = true;

        // How this projectile deals with collisions
        public bool m_DespawnAfterCollisionEnter = true;
        public bool m_HiddenDuringCollisionDespawn = true;
        public bool m_DealDamageOnCollisionEnter = true;
        public float m_CollisionDespawnDelay = 3f;

        // Visuals & Audio
        public float m_Lifespan = 15f;

        #endregion JSON Serialized

        public virtual void Awake() {
            // No children: Cannot reference visual prefab
            if (transform.childCount == 0) { return; }

            // The first child is treated as the visual model that FixedUpdate aligns with the
            // motion vector.
            m_AttachedPrefab = transform.GetChild(0).gameObject;
        }

        public override void Setup(ItemDataBlock data) {
            base.Setup(data);
        }

        public virtual void Update() {
            if (m_BWP == null) {
                Destroy(this);
            }

            if (m_DespawnTimer < Time.time) {
                ItemReplicationManager.DeSpawn(ReplicationWrapper.Replicator);
            }
        }

        public virtual void FixedUpdate() {
            if (!m_PointTowardsMotionVector) { return; }

            m_AttachedPrefab.transform.forward = m_Rigidbody.velocity.normalized;
        }

        public virtual void OnCollisionEnter(Collision col) {
            m_BWP.Invoke_a_OnBulletHit(transform.position);
            IDamageable damageable;
            if (m_DealDamageOnCollisionEnter && ((damageable = col.collider.GetComponent<IDamageable>()) != null)) {
                // Damage and the stagger and precision multipliers come from the owning weapon's
                // archetype data, and the hit direction is the current velocity.
                damageable.BulletDamage(
                    m_BWP.Archetype.m_archetypeData.Damage,
                    (Agents.Agent)Owner,
                    transform.position,
                    m_Rigidbody.velocity.normalized,
                    col.contacts[0].normal,
                    true,
                    m_BWP.Archetype.m_archetypeData.StaggerDamageMulti,
                    m_BWP.Archetype.m_archetypeData.PrecisionDamageMulti
                    );
            }

            if (m_HiddenDuringCollisionDespawn) {
                // The item is hidden by moving it 1000 units down and stopping it. The deadline is
                // then reset to Time.time plus m_CollisionDespawnDelay, replacing the lifespan
                // deadline; for example, a hit at 10 s with a 3 s delay despawns at 13 s.
                gameObject.transform.Translate(new Vector3(0, -1000, 0));
                m_Rigidbody.useGravity = false;
                m_Rigidbody.velocity = Vector3.zero;
                m_DespawnTimer = Time.time + m_CollisionDespawnDelay;
            }
        }

        public override void OnDespawn() {
            base.OnDespawn();
        }

        public virtual void BWP_Setup(BulletWeaponPlus bwp) {
            m_BWP = bwp;
            m_Settings = bwp.m_AdvancedArchetype.ThrowingWeaponSettings;

            m_Rigidbody = gameObject.GetComponent<Rigidbody>();
            m_Collider = gameObject.GetComponent<Collider>();

            // With the default m_Lifespan of 15, the item despawns 15 seconds after setup unless a
            // collision resets the deadline.
            m_DespawnTimer = Time.time + m_Lifespan;
            gameObject.active = true;
        }
    }
}
