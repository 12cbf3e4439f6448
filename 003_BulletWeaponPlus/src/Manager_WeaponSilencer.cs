/*
 * Turns a weapon's shots into targeted enemy alerts. Setup subscribes OnFire to the weapon's fire
 * event. On the master, at most once per second, OnFire collects the enemies whose damage
 * colliders lie within the larger of two radii and counts each enemy once. For each enemy with a
 * clear line of sight, it sends an insta-detect noise when the enemy is within the hard radius and
 * a detectable noise otherwise, placed at the enemy's own position and node.
 */
using Agents;
using Enemies;
using FX_EffectSystem;
using Gear;
using HarmonyLib;
using Player;
using SNetwork;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BulletWeaponPlus
{
    public enum eBulletType
    {
        Raycast = 0,
        ThrowingWeapon = 1,
        Beam = 2,
        Shooter = 3
    }
    public class Manager_WeaponSilencer : MonoBehaviour
    {
        public Manager_WeaponSilencer(IntPtr value) : base(value) { }

        public BulletWeaponPlus m_BWP;
        public WeaponSilencerSettings m_SilencerSettings;
        public NM_NoiseData m_SoftAlert_NoiseData;
        public NM_NoiseData m_HardAlert_NoiseData;

        public float m_SoftAlert_Radius, m_HardAlert_Radius;
        public PlayerAgent m_Owner;

        /// <summary>
        /// Time.time before which further shots raise no alerts.
        /// </summary>
        public float m_Cooldown = 0.0f;
        /// <summary>
        /// Returns itself so it can be chained onto AddComponent.
        /// </summary>
        public Manager_WeaponSilencer Setup(BulletWeaponPlus bwp, PlayerAgent owner)
        {
            m_BWP = bwp;
            m_Owner = owner;
            m_SilencerSettings = bwp.m_AdvancedArchetype.SilencerSettings;
            m_SoftAlert_Radius = m_SilencerSettings.EnemySoftAlertRadius;
            m_HardAlert_Radius = m_SilencerSettings.EnemyHardAlertRadius;
            bwp.a_OnBulletFire += OnFire;
            return this;
        }

        public void Start()
        {
            // Both noise templates use a tiny radius, and OnFire moves each one onto a single
            // enemy before sending it, so each noise is aimed at that enemy.
            m_SoftAlert_NoiseData = new NM_NoiseData()
            {
                radiusMin = 0.01f,
                radiusMax = 1,
                yScale = 1f,
                type = NM_NoiseType.Detectable,
                includeToNeightbourAreas = true,
                raycastFirstNode = true
            };

            m_HardAlert_NoiseData = new NM_NoiseData()
            {
                radiusMin = 0.01f,
                radiusMax = 1,
                yScale = 1,
                type = NM_NoiseType.InstaDetect,
                includeToNeightbourAreas = true,
                raycastFirstNode = true,

            };
        }

        public void OnFire()
        {
            // Shots at 0.0, 0.5 and 1.1 seconds raise alerts only at 0.0 and 1.1; clients never
            // raise them.
            if (Time.time < m_Cooldown || !SNet.IsMaster)
            {
                return;
            }
            m_Cooldown = Time.time + 1.0f;
            if (m_Owner == null)
            {
                m_Owner = gameObject.GetComponent<BulletWeapon>().Owner;
            }

            // The sphere uses the larger radius: with soft 10 and hard 4 it searches 10 units
            // around the owner.
            var hits = Physics.OverlapSphere(m_Owner.Position, Mathf.Max(m_SoftAlert_Radius, m_HardAlert_Radius), LayerManager.MASK_ENEMY_DAMAGABLE);

            List<EnemyAgent> enemies = new List<EnemyAgent>();

            foreach (var hit in hits)
            {
                Dam_EnemyDamageLimb limb = hit.GetComponent<Dam_EnemyDamageLimb>();

                if (limb == null)
                {
                    continue;
                }

                var enemy = limb.GlueTargetEnemyAgent;

                if (enemy == null)
                {
                    continue;
                }

                // Several limb colliders share one enemy; the list keeps each enemy to one alert.
                if (enemies.Contains(enemy))
                {
                    continue;
                }

                enemies.Add(enemy);

                // Enemies hidden behind world geometry get no noise, but they stay in the list, so
                // their other limbs are skipped too.
                if (!Physics.Linecast(m_Owner.EyePosition, enemy.EyePosition, LayerManager.MASK_WORLD))
                {
                    // The distance is measured eye to eye, so it can differ from the collider
                    // distance used by the sphere search.
                    if (Vector3.Distance(m_Owner.EyePosition, enemy.EyePosition) <= m_HardAlert_Radius)
                    {
                        m_HardAlert_NoiseData.noiseMaker = m_Owner.Cast<INM_NoiseMaker>();
                        m_HardAlert_NoiseData.position = enemy.Position;
                        m_HardAlert_NoiseData.node = enemy.CourseNode;
                        NoiseManager.MakeNoise(m_HardAlert_NoiseData);
                    }
                    else
                    {
                        m_SoftAlert_NoiseData.noiseMaker = m_Owner.Cast<INM_NoiseMaker>();
                        m_SoftAlert_NoiseData.position = enemy.Position;
                        m_SoftAlert_NoiseData.node = enemy.CourseNode;
                        NoiseManager.MakeNoise(m_SoftAlert_NoiseData);
                    }

                }


            }
        }
    }
}
