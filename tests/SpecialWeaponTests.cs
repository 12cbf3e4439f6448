/*
 * Covers the beam, thrown-item and shooter bullet types of BulletWeaponPlus. Wield spawns
 * archetype 2 with the given settings, wields it and returns the requested subclass, whose
 * m_Weapon does the firing. LastProjectile reads the ProjectileTargeting on the object
 * ProjectileManager last stored in s_tempGO. Thrown items and shooter projectiles spawn only on
 * the master, and tests step frames until these hit. Beam tests check damage, layer masks,
 * dimension and gate checks, and the VFX pool.
 */
using System.Collections.Generic;
using BulletWeaponPlus;
using ChainedPuzzles;
using SNetwork;
using UnityEngine;
using Xunit;
using static Host;

public class SpecialWeaponTests
{
    public SpecialWeaponTests() => Host.Start();


    /// <summary>The shotgun (damage 10, no spread) with these settings, wielded.</summary>
    static T Wield<T>(AdvancedArchetypeSettings settings) where T : BulletWeaponPlus.BulletWeaponPlus
    {
        var weapon = Host.Spawn(2, settings);
        weapon.OnWield();
        return weapon.GetComponent<T>();
    }

    static ProjectileTargeting LastProjectile => ProjectileManager.s_tempGO.GetComponent<ProjectileTargeting>();

    [Fact]
    public void BeamDamagesEachAgentAlongItOnceAndFadesOut()
    {
        // An extra collider whose limb is glued to Enemy1 puts a second hit on the same agent
        // along the beam.
        var arm = new GameObject("Enemy1Arm") { layer = LayerMask.NameToLayer("EnemyDamagable") };
        arm.transform.parent = Enemy1.transform;
        arm.transform.localPosition = new Vector3(0.4f, 0f, 0f);
        arm.AddComponent<SphereCollider>();
        arm.AddComponent<Dam_EnemyDamageLimb>().GlueTargetEnemyAgent = Enemy1;

        var beam = Wield<BulletWeaponPlus_Beam>(new AdvancedArchetypeSettings { BulletType = eBulletType.Beam });
        beam.m_Weapon.Fire();
        // Enemy1 loses 10 only once despite its two colliders, Enemy2 also loses 10, and the
        // teammate is untouched.
        Assert.Equal((90f, 90f, 100f), (Enemy1.Health, Enemy2.Health, StandInLevel.Teammate.Health));
        var drawn = beam.m_BeamVFXPool[0];
        Assert.True(drawn.active);
        Assert.Equal(11f, drawn.transform.GetChild(0).localScale.z, 3);

        // Two frames fade the beam out: it ends inactive, with x scale 0.5 and its second child's
        // _InvFade at 0.
        Frame.Step();
        Frame.Step();
        Assert.False(drawn.active);
        Assert.Equal(0.5f, drawn.transform.localScale.x, 3);
        Assert.Equal(0f, drawn.transform.GetChild(1).GetComponent<Renderer>().material.GetFloat("_InvFade"));
    }

    [Fact]
    public void PenetrationSettingsChooseWhatStopsTheBeam()
    {
        // These world layers stop a beam by default.
        int world = LayerMask.GetMask("Default", "Default_NoGraph", "Default_BlockGraph", "ProjectileBlocker", "Dynamic");
        Assert.Equal(world, Wield<BulletWeaponPlus_Beam>(new AdvancedArchetypeSettings { BulletType = eBulletType.Beam }).m_LayerMask);
        // WorldPenetration empties the mask, so nothing stops the beam.
        Assert.Equal(0, Wield<BulletWeaponPlus_Beam>(new AdvancedArchetypeSettings { BulletType = eBulletType.Beam, BeamSettings = { WorldPenetration = true } }).m_LayerMask);

        var stopped = Wield<BulletWeaponPlus_Beam>(new AdvancedArchetypeSettings { BulletType = eBulletType.Beam, BeamSettings = { EnemyPenetration = false } });
        // Without enemy penetration, the enemy and player layers join the mask, so the beam stops
        // at Enemy1 and Enemy2 keeps 100.
        Assert.Equal(world | LayerMask.GetMask("EnemyDamagable", "PlayerSynced"), stopped.m_LayerMask);
        stopped.m_Weapon.Fire();
        Assert.Equal((90f, 100f), (Enemy1.Health, Enemy2.Health));
    }

    [Fact]
    public void BeamSkipsEnemiesInAnotherDimensionOrBehindAClosedGate()
    {
        // Enemy1 is put in another dimension and Enemy2 in a zone whose source gate has not been
        // opened, so the beam hurts neither. Opening the gate makes Enemy2 a target.
        Enemy1.CourseNode.m_zone.DimensionIndex = eDimensionIndex.Dimension_1;
        Enemy2.CourseNode.m_zone.LocalIndex = eLocalZoneIndex.Zone_1;
        var beam = Wield<BulletWeaponPlus_Beam>(new AdvancedArchetypeSettings { BulletType = eBulletType.Beam });
        beam.m_Weapon.Fire();
        Assert.Equal((100f, 100f), (Enemy1.Health, Enemy2.Health));

        Enemy2.CourseNode.m_zone.m_sourceGate.HasBeenOpenedDuringPlay = true;
        beam.m_Weapon.Fire();
        Assert.Equal((100f, 90f), (Enemy1.Health, Enemy2.Health));
    }

    [Fact]
    public void BeamPoolWrapsAtAHundred()
    {
        var beam = Wield<BulletWeaponPlus_Beam>(new AdvancedArchetypeSettings { BulletType = eBulletType.Beam });
        // From index 99, one shot uses slot 99 and wraps the index to 0.
        beam.m_BeamVFXPoolIndex = 99;
        beam.m_Weapon.Fire();
        Assert.Equal(0, beam.m_BeamVFXPoolIndex);
        Assert.True(beam.m_BeamVFXPool[99].active);
    }

    [Fact]
    public void ThrownItemDamagesWhatItHitsAndDespawnsAfterTheDelayOrItsLifespan()
    {
        // Item 30 is registered as a PhysicsProjectile prefab so the thrower can spawn it.
        StandInLevel.RegisterItemPrefab<PhysicsProjectile>(30);
        var thrower = Wield<BulletWeaponPlus_Throwable>(new AdvancedArchetypeSettings
        {
            BulletType = eBulletType.ThrowingWeapon,
            ThrowingWeaponSettings = { ItemIDs = new List<uint> { 30 }, Velocity = 40f },
            ExplosiveBullets = { Enabled = true },
        });
        thrower.m_Weapon.Fire();
        var item = Assert.Single(Object.FindObjectsOfType<PhysicsProjectile>());
        Assert.Equal(40f, item.m_Rigidbody.velocity.z, 3);

        // Six frames carry the item into Enemy1, dealing 10 damage and an explosion near z 10. The
        // item is then hidden below y -900 and is gone 3 s later.
        for (int frame = 0; frame < 6; frame++) Frame.Step();
        Assert.Equal(90f, Enemy1.Health);
        Assert.Equal(10f, Assert.Single(DamageUtil.Explosions, e => e.Position.z < 11f).Position.z, 0);
        Assert.True(item.transform.position.y < -900f);
        Frame.Step(3f);
        Assert.Empty(Object.FindObjectsOfType<PhysicsProjectile>());

        // Not hidden, the item flies on after a hit until its lifespan ends.
        ItemReplicationManager.ItemPrefabs[30].GetComponent<PhysicsProjectile>().m_HiddenDuringCollisionDespawn = false;
        thrower.m_Weapon.Fire();
        for (int frame = 0; frame < 6; frame++) Frame.Step();
        // Three seconds after the hit the item still exists; 15 s more ends its lifespan.
        Frame.Step(3f);
        Assert.Single(Object.FindObjectsOfType<PhysicsProjectile>());
        Frame.Step(15f);
        Assert.Empty(Object.FindObjectsOfType<PhysicsProjectile>());
    }

    [Fact]
    public void OnlyTheMasterThrowsOrShoots()
    {
        StandInLevel.RegisterItemPrefab<PhysicsProjectile>(0);
        // Cleared so that any projectile the shooter made would show up here.
        ProjectileManager.s_tempGO = null;
        // As a client, neither weapon spawns anything. The finally restores master status for
        // later tests.
        SNet.IsMaster = false;
        try
        {
            Wield<BulletWeaponPlus_Throwable>(new AdvancedArchetypeSettings { BulletType = eBulletType.ThrowingWeapon }).m_Weapon.Fire();
            Wield<BulletWeaponPlus_Shooter>(new AdvancedArchetypeSettings { BulletType = eBulletType.Shooter }).m_Weapon.Fire();
            Assert.Empty(Object.FindObjectsOfType<PhysicsProjectile>());
            Assert.Null(ProjectileManager.s_tempGO);
        }
        finally { SNet.IsMaster = true; }
    }

    [Fact]
    public void ShooterProjectileFliesWithTheSettingsAndHitsWhatBulletsHit()
    {
        // Saved so the test can check that firing leaves this shared mask as it was.
        int enemyProjectileMask = LayerManager.MASK_ENEMY_PROJECTILE_COLLIDERS;
        Wield<BulletWeaponPlus_Shooter>(new AdvancedArchetypeSettings { BulletType = eBulletType.Shooter, ShooterBulletSettings = { SpeedMultiplier = 2f } }).m_Weapon.Fire();
        // Speed 40 is the game's 20 doubled by SpeedMultiplier 2, and the maximum damage of 10
        // matches the archetype's bullet damage.
        Assert.Equal((40f, 10f, 69), (LastProjectile.Speed, LastProjectile.m_maxDamage, LastProjectile.m_explosionTargetMask));

        for (int frame = 0; frame < 6; frame++) Frame.Step();
        // Like a bullet, the projectile hits Enemy1 and leaves Enemy2 at 100.
        Assert.Equal((90f, 100f), (Enemy1.Health, Enemy2.Health));
        Assert.Equal(enemyProjectileMask, LayerManager.MASK_ENEMY_PROJECTILE_COLLIDERS);
    }

    [Fact]
    public void ShooterSettingsOverrideSpeedAndLightAndLeaveOtherProjectilesAsTheGameMakesThem()
    {
        // A projectile fired by the game rather than by a shooter weapon keeps speed 20, light
        // range 1 and its own mask, and it harms no enemy in 20 frames.
        ProjectileManager.WantToFireTargeting(ProjectileType.TargetingSmall, null, Vector3.zero, Vector3.forward, 1, 0f);
        var untagged = LastProjectile;
        Assert.Equal((20f, 1f), (untagged.Speed, untagged.LightRange));
        Assert.NotEqual(69, untagged.m_explosionTargetMask);
        for (int frame = 0; frame < 20; frame++) Frame.Step();
        Assert.Equal((100f, 100f), (Enemy1.Health, Enemy2.Health));

        Wield<BulletWeaponPlus_Shooter>(new AdvancedArchetypeSettings
        {
            BulletType = eBulletType.Shooter,
            ShooterBulletSettings = { SpeedMultiplier = 2f, DirectlyOverrideSpeed = true, SpeedOverride = 7f, OverrideProjectileLightSettings = true, LightColor = new JsonColor(0f, 1f, 0f, 1f), LightRange = 9f },
        }).m_Weapon.Fire();
        // DirectlyOverrideSpeed takes SpeedOverride 7 instead of doubling the speed, and the light
        // override sets range 9 and a green colour.
        Assert.Equal((7f, 9f, new Color(0f, 1f, 0f)), (LastProjectile.Speed, LastProjectile.LightRange, LastProjectile.LightColor));
    }
}
