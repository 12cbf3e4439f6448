/*
 * Exercises BulletWeaponPlus firing on weapons spawned through Host.Spawn, which either stores an
 * enabled entry for the archetype or removes it. With no entry the weapon has no BulletWeaponPlus
 * component and fires as the game does. With an entry, shots count in Player.Sync.FiredBullets
 * only while the weapon is wielded. Results are read from shared state: enemy health, the tracer
 * pool, DamageUtil.Explosions, FX_Manager, and NoiseManager.Noises. Frame.Step advances time for
 * the fire-rate and silencer managers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BulletWeaponPlus;
using FX_EffectSystem;
using Gear;
using Player;
using UnityEngine;
using Xunit;
using static Host;

public class RaycastWeaponTests
{
    /// <summary>
    /// This runs before every test, so each test starts on a rebuilt level with enemies at 100
    /// health and no shots counted.
    /// </summary>
    public RaycastWeaponTests() => Host.Start();

    static PlayerAgent Player => StandInLevel.LocalPlayer;

    [Fact]
    public void SpawnAddsTheComponentOfItsBulletTypeAndTheManagersItEnables()
    {
        // ReserveAmmoCapacity 200 is expected to set this archetype's CostOfBullet to 0.5.
        var settings = new AdvancedArchetypeSettings { ReserveAmmoCapacity = 200, ExplosiveBullets = { Enabled = true }, FireRateSettings = { Enabled = true }, SilencerSettings = { Enabled = true } };
        var weapon = Host.Spawn(1, settings);
        Assert.IsType<BulletWeaponPlus.BulletWeaponPlus>(weapon.GetComponent<BulletWeaponPlus.BulletWeaponPlus>());
        Assert.NotNull(weapon.GetComponent<Manager_ExplosiveBullets>());
        Assert.NotNull(weapon.GetComponent<Manager_FireRateMod>());
        Assert.NotNull(weapon.GetComponent<Manager_WeaponSilencer>());
        Assert.Equal(0.5f, weapon.ArchetypeData.CostOfBullet);
        // A weapon spawned as synced gets the component too.
        Assert.NotNull(StandInLevel.SpawnWeapon(1, synced: true).GetComponent<BulletWeaponPlus.BulletWeaponPlus>());

        // Each of the other bullet types gets its own subclass of BulletWeaponPlus.
        foreach (var (type, component) in new[] { (eBulletType.Beam, typeof(BulletWeaponPlus_Beam)), (eBulletType.ThrowingWeapon, typeof(BulletWeaponPlus_Throwable)), (eBulletType.Shooter, typeof(BulletWeaponPlus_Shooter)) })
            Assert.IsType(component, Host.Spawn(2, new AdvancedArchetypeSettings { BulletType = type }).GetComponent<BulletWeaponPlus.BulletWeaponPlus>());
    }

    [Fact]
    public void WithoutAnEnabledEntryTheWeaponSpawnsAndFiresAsTheGameDoes()
    {
        // With no entry, the game's own shot leaves 4 in the clip, takes Enemy1 to 50, leaves
        // Enemy2 untouched, and counts no replaced shot.
        var weapon = Host.Spawn(3, null);
        weapon.OnWield();
        weapon.Fire();
        Assert.Null(weapon.GetComponent<BulletWeaponPlus.BulletWeaponPlus>());
        Assert.Equal(4, weapon.m_clip);
        Assert.Equal((50f, 100f), (Enemy1.Health, Enemy2.Health));
        Assert.Equal(0, Player.Sync.FiredBullets);
    }

    [Fact]
    public void OnlyAWieldedWeaponHasItsFiringReplaced()
    {
        var weapon = Host.Spawn(3, new AdvancedArchetypeSettings());
        // Shots fired before OnWield and after OnUnWield are not counted; only the shot fired
        // while wielded raises the count to 1.
        weapon.Fire();
        Assert.Equal(0, Player.Sync.FiredBullets);
        weapon.OnWield();
        weapon.Fire();
        Assert.Equal(1, Player.Sync.FiredBullets);
        weapon.OnUnWield();
        weapon.Fire();
        Assert.Equal(1, Player.Sync.FiredBullets);
    }

    [Fact]
    public void OneTriggerPullFiresEveryPelletAndOneRound()
    {
        var weapon = Host.Spawn(2, new AdvancedArchetypeSettings { ShotgunSettings = { Enabled = true, ShotgunBulletCount = 5, ShotgunConeSize = 20f } });
        weapon.OnWield();
        // These counts are taken before firing, so the asserts measure only this one trigger pull.
        int tracers = BulletWeapon.s_tracerPool.m_acquired.Count, shells = WeaponShellManager.s_ejected;
        weapon.Fire();
        // Five pellets draw five tracers. The clip, the fired count, the muzzle flash, the ejected
        // shells and the recoil each change once, as for a single round.
        Assert.Equal(5, BulletWeapon.s_tracerPool.m_acquired.Count - tracers);
        Assert.Equal(90f, Enemy1.Health);
        Assert.Equal((5, 1), (weapon.m_clip, Player.Sync.FiredBullets));
        Assert.Equal((1, shells + 1, -1f), (weapon.m_muzzleFlash.m_plays, WeaponShellManager.s_ejected, weapon.m_recoilRotOffset.velocity.x));
        // A plain shot sets the player's noise to Test, unlike the silenced shot below, which
        // leaves it at None.
        Assert.Equal(PlayerAgent.NoiseType.Test, Player.Noise);
    }

    [Fact]
    public void PelletsSpreadAroundTheConeOnAWeaponOfOnePellet()
    {
        var weapon = Host.Spawn(1, new AdvancedArchetypeSettings { ShotgunSettings = { Enabled = true, ShotgunBulletCount = 5, ShotgunConeSize = 5f } });
        var hits = new List<Vector3>();
        weapon.GetComponent<BulletWeaponPlus.BulletWeaponPlus>().a_OnBulletHit += hits.Add;
        weapon.OnWield();
        weapon.Fire();
        // With a cone of 5 on archetype 1, four of the five hits land beyond z 20, and no two hits
        // share a point.
        Assert.Equal(4, hits.Count(hit => hit.z > 20f));
        Assert.Equal(5, hits.Distinct().Count());
    }

    [Fact]
    public void PelletCountBelowOneFiresOne()
    {
        // A pellet count of 0 is raised to one, so one tracer is drawn.
        var weapon = Host.Spawn(2, new AdvancedArchetypeSettings { ShotgunSettings = { Enabled = true, ShotgunBulletCount = 0 } });
        weapon.OnWield();
        int tracers = BulletWeapon.s_tracerPool.m_acquired.Count;
        weapon.Fire();
        Assert.Equal(1, BulletWeapon.s_tracerPool.m_acquired.Count - tracers);
    }

    [Fact]
    public void UnlimitedMagazineRefillsTheClip()
    {
        var weapon = Host.Spawn(2, new AdvancedArchetypeSettings { UnlimitedMagazine = true });
        weapon.OnWield();
        weapon.Fire();
        // The round just fired is put back, so the clip equals ClipSize again.
        Assert.Equal(weapon.ClipSize, weapon.m_clip);
    }

    [Fact]
    public void PiercingGoesThroughEnemiesAndStopsAtTheWallAndAtTheLimit()
    {
        var weapon = Host.Spawn(3, new AdvancedArchetypeSettings { ExplosiveBullets = { Enabled = true } });
        // A limit of 5 lets the ray pass both enemies, taking each to 50. It then stops at the
        // wall, where the effect lands at z 22, and three explosions go off.
        weapon.ArchetypeData.PiercingDamageCountLimit = 5;
        weapon.OnWield();
        weapon.Fire();
        Assert.Equal((50f, 50f), (Enemy1.Health, Enemy2.Health));
        Assert.Equal(22f, FX_Manager.EffectTargetPosition.z, 3);
        Assert.Equal(3, DamageUtil.Explosions.Count);

        // A limit of 1 lets only Enemy1 take this shot's 50, which brings it from 50 to 0.
        weapon.ArchetypeData.PiercingDamageCountLimit = 1;
        weapon.Fire();
        Assert.Equal((0f, 50f), (Enemy1.Health, Enemy2.Health));

        // Out of range of the wall, the cast after the second enemy finds nothing and sets off nothing.
        (weapon.ArchetypeData.PiercingDamageCountLimit, weapon.MaxRayDist) = (5, 20f);
        // Clearing first leaves only this shot's explosions in the list.
        DamageUtil.Explosions.Clear();
        weapon.Fire();
        Assert.Equal(new[] { 9.5f, 14.5f }, DamageUtil.Explosions.Select(e => e.Position.z));
    }

    [Fact]
    public async Task ExplosiveBulletsDetonateAtTheHitSparingPlayersUnlessFriendlyFire()
    {
        // The loop runs twice, with Host.Start resetting the level between runs, so friendly fire
        // is the only thing that changes.
        foreach (var friendlyFire in new[] { false, true })
        {
            Host.Start();
            var weapon = Host.Spawn(2, new AdvancedArchetypeSettings { ExplosiveBullets = { Enabled = true, Radius = 4f, Damage = 5f, FriendlyFireEnabled = friendlyFire, VFX = { Lifetime = 2f } } });
            weapon.OnWield();
            weapon.Fire();
            // Enemy1 ends at 85: 10 from the bullet and 5 from the explosion. Enemy2 stays at 100.
            // The teammate loses 5 only when friendly fire is on.
            Assert.Equal((85f, 100f), (Enemy1.Health, Enemy2.Health));
            Assert.Equal(friendlyFire ? 95f : 100f, StandInLevel.Teammate.Health);
            // The single explosion posts exactly one sound and creates one light.
            Assert.Equal(704948356u, Assert.Single(weapon.Sound.m_posted));
            Assert.Single(FX_Manager.Lights);
        }
        // After 300 ms, well inside the 2 s VFX lifetime, the light is still allocated.
        await Task.Delay(300);
        Assert.True(FX_Manager.Lights[0].m_allocated);
    }

    [Fact]
    public void FireRateChangesEachShotWithinTheBoundsAndEasesBackWhenNotFiring()
    {
        var settings = new AdvancedArchetypeSettings { FireRateSettings = { Enabled = true, ShotDelayChangePerShot = -0.02f, ShotDelayLowerBounds = 0.05f, ShotDelayUpperBounds = 0.2f, ShotDelayRecoveryRate = 0.5f } };
        var weapon = Host.Spawn(4, settings);
        weapon.OnWield();
        weapon.Fire();
        // The first shot leaves 0.08. Two more shots would bring it to 0.04, so the lower bound
        // holds it at 0.05.
        Assert.Equal(0.08f, weapon.ArchetypeData.ShotDelay, 4);
        weapon.Fire();
        weapon.Fire();
        Assert.Equal(0.05f, weapon.ArchetypeData.ShotDelay, 4);

        // One idle frame eases the delay from 0.05 to 0.075.
        Frame.Step();
        Assert.Equal(0.075f, weapon.ArchetypeData.ShotDelay, 4);
        // With the archetype marked as firing, the next frame gives 0.055 instead.
        weapon.m_archeType.m_firing = true;
        Frame.Step();
        Assert.Equal(0.055f, weapon.ArchetypeData.ShotDelay, 4);

        // A change of +0.5 per shot overshoots, so the delay is clamped to the upper bound of 0.2.
        settings.FireRateSettings.ShotDelayChangePerShot = 0.5f;
        weapon.Fire();
        Assert.Equal(0.2f, weapon.ArchetypeData.ShotDelay, 4);
    }

    [Fact]
    public void SilencerAlertsEnemiesInSightAtMostOnceASecond()
    {
        // Both enemies share one name, yet each still gets its own alert.
        Enemy2.gameObject.name = Enemy1.gameObject.name;
        var weapon = Host.Spawn(2, new AdvancedArchetypeSettings { SilencerSettings = { Enabled = true, EnemyHardAlertRadius = 12f, EnemySoftAlertRadius = 40f } });
        weapon.OnWield();
        Frame.Step();
        weapon.Fire();
        weapon.Fire();
        // Enemy1 gets InstaDetect under the hard radius of 12 and Enemy2 gets Detectable under the
        // soft radius of 40. The second shot in the same frame adds no alerts, and the silenced
        // player makes no noise.
        Assert.Equal(new[] { (NM_NoiseType.InstaDetect, Enemy1.Position), (NM_NoiseType.Detectable, Enemy2.Position) }, Alerts());
        Assert.Equal(PlayerAgent.NoiseType.None, Player.Noise);

        // Moved to z 30, Enemy2 gets no alert from the shot fired after the next second.
        Enemy2.transform.position = new Vector3(0f, 0f, 30f);
        NoiseManager.Noises.Clear();
        Frame.Step(1f);
        weapon.Fire();
        Assert.Equal(new[] { (NM_NoiseType.InstaDetect, Enemy1.Position) }, Alerts());

        // Keeps only the noises that have a noiseMaker, as type and position pairs.
        static (NM_NoiseType, Vector3)[] Alerts() => NoiseManager.Noises.Where(n => n.noiseMaker != null).Select(n => (n.type, n.position)).ToArray();
    }

    [Fact]
    public void BulletDamageToAnEnemyMakesADetectableNoiseThere()
    {
        // A direct BulletDamage call on the limb yields exactly one noise, Detectable, at Enemy2's
        // position and on its course node.
        Enemy2.GetComponent<Dam_EnemyDamageLimb>().BulletDamage(1f, null, Vector3.zero, Vector3.forward, Vector3.up, false, 1f, 1f);
        var noise = Assert.Single(NoiseManager.Noises);
        Assert.Equal((NM_NoiseType.Detectable, Enemy2.Position), (noise.type, noise.position));
        Assert.Same(Enemy2.CourseNode, noise.node);
    }
}
