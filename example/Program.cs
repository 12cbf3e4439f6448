// The host's part: loads the plug-ins as the game's loader does, then plays a short session in the
// game stand-in and prints what the plug-ins changed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.IL2CPP;
using BulletWeaponPlus;
using GameData;
using GTFO.API;
using MTFO.Managers;
using FX_EffectSystem;
using UnityEngine;
using Object = UnityEngine.Object;

// The first argument names the game folder, and it is "game" when no argument is given. The Custom
// folder is set under it here, and LoadPlugins puts the BepInEx config folder under the same path.
var gameFolder = args.Length > 0 ? args[0] : "game";
ConfigManager.CustomPath = Path.Combine(gameFolder, "Custom");
// The plug-ins' Load runs first. Whatever their Load sets up is therefore in place before
// Initialize copies fresh blocks from DataFiles and before the startup-asset callbacks run.
IL2CPPChainloader.LoadPlugins(gameFolder, typeof(RunAndGun.BasePlugin).Assembly, typeof(OldBioADS.EntryPoint).Assembly, typeof(Plugin).Assembly);
GameDataInit.Initialize();
AssetAPI.InvokeOnStartupAssetsLoaded();
Console.WriteLine($"settings file: {CustomDatablockManager.FilePath}, archetype IDs kept: [{string.Join(", ", CustomDatablockManager.Settings.Keys)}]");

// In the code shown, PLOC_Run and PLOC_Fall both set ItemDownTrigger and IsRunning to true. So the
// flags printed after each Enter differ from that only where the loaded plug-ins change it.
var player = StandInLevel.Build();
new PLOC_Run(player).Enter();
Console.WriteLine($"run: item down {player.FPItemHolder.ItemDownTrigger}, running {player.Locomotion.IsRunning}");
new PLOC_Fall(player).Enter();
Console.WriteLine($"fall: item down {player.FPItemHolder.ItemDownTrigger}, running {player.Locomotion.IsRunning}");

// Aim is set before UpdateTagProgress, which copies ItemAimTrigger into m_TaggedWhileAiming.
// Printing the trigger again afterwards shows whether it was changed during that update.
player.FPItemHolder.ItemAimTrigger = true;
StandInLevel.BioTracker.UpdateTagProgress();
Console.WriteLine($"bio tracker: saw aiming {StandInLevel.BioTracker.m_TaggedWhileAiming}, aiming after {player.FPItemHolder.ItemAimTrigger}");

// GetBlock gives null when no block of that ID was loaded, so these two lines would throw if block
// 10 or item 28 were missing. Both are in DataFiles.
var fps = GameDataBlockBase<ItemFPSSettingsDataBlock>.GetBlock(10);
Console.WriteLine($"item FPS settings 10: zoom position {fps.localPosZoom}, zoom rotation {fps.localRotZoom}");
Console.WriteLine($"item 28: crosshair when aiming {GameDataBlockBase<ItemDataBlock>.GetBlock(28).ShowCrosshairWhenAiming}");

StandInLevel.RegisterItemPrefab<PhysicsProjectile>(30);
foreach (var archetype in GameDataBlockBase<ArchetypeDataBlock>.GetAllBlocks())
{
    // The player is rebuilt for each archetype, so the printed Sync.FiredBullets and Noise belong
    // to that weapon's session.
    player = StandInLevel.Build();
    var weapon = StandInLevel.SpawnWeapon(archetype.persistentID);
    weapon.OnWield();
    // With m_firing held and the weapon wielded, BulletWeapon.Update fires once and then waits
    // ShotDelay before the next shot.
    weapon.m_archeType.m_firing = true;
    float firingShotDelay = 0f;
    var thrownPath = new List<Vector3>();
    for (int frame = 0; frame < 16; frame++)
    {
        // At frame 6 the trigger is released and ShotDelay is read while still firing. Comparing
        // it with shotDelayAfter, read after the loop, shows whether the value is changed during
        // firing and left that way.
        if (frame == 6) (firingShotDelay, weapon.m_archeType.m_firing) = (archetype.ShotDelay, false);
        Frame.Step();
        // Only the first PhysicsProjectile found is taken each frame, so the path gets at most one
        // position per frame.
        thrownPath.AddRange(Object.FindObjectsOfType<PhysicsProjectile>().Take(1).Select(item => item.transform.position));
    }
    var shotDelayAfter = archetype.ShotDelay;
    Frame.Step(16f);
    weapon.OnUnWield();

    // GetComponent gives null when the plug-ins added no such component to this weapon. The line
    // then prints "none", and the switch below matches no case.
    var component = weapon.GetComponent<BulletWeaponPlus.BulletWeaponPlus>();
    Console.WriteLine($"{archetype.PublicName} ({archetype.persistentID}): component {component?.GetType().Name ?? "none"}, clip {weapon.m_clip}/{weapon.ClipSize}, fired bullets {player.Sync.FiredBullets}, owner noise {player.Noise}");
    Console.WriteLine($"  enemy health {string.Join(", ", StandInLevel.Enemies.Select(e => e.Health))}, teammate health {StandInLevel.Teammate.Health}");
    Console.WriteLine($"  noises [{string.Join(", ", NoiseManager.Noises.Select(n => $"{n.type} at {n.position}"))}]");
    Console.WriteLine($"  explosions [{string.Join(", ", DamageUtil.Explosions.Select(e => $"{e.Damage} at {e.Position}"))}], lights {FX_Manager.Lights.Count}, sounds [{string.Join(", ", weapon.Sound.m_posted)}]");
    Console.WriteLine($"  shot delay firing {firingShotDelay:0.###}, after {shotDelayAfter:0.###}, cost of bullet {archetype.CostOfBullet:0.###}");
    switch (component)
    {
        case BulletWeaponPlus_Beam beam:
            var first = beam.m_BeamVFXPool[0].transform;
            // The printed length is twice the first child's z scale, so a child scaled 5 on z
            // reports a length of 10.
            Console.WriteLine($"  beams drawn {beam.m_BeamVFXPoolIndex}, shown after the fade {beam.m_BeamVFXPool.Count(b => b.active)}; first beam: length {first.GetChild(0).localScale.z * 2f:0.##}, width {first.localScale.x:0.##}, glow {first.GetChild(1).GetComponent<Renderer>().material.GetFloat("_InvFade")}");
            break;
        case BulletWeaponPlus_Throwable:
            Console.WriteLine($"  thrown item path [{string.Join(", ", thrownPath)}], items left after the lifespan {Object.FindObjectsOfType<PhysicsProjectile>().Length}");
            break;
        case BulletWeaponPlus_Shooter:
            // s_tempGO is the object of the projectile made last, so only the final shot is
            // described.
            var projectile = ProjectileManager.s_tempGO.GetComponent<ProjectileTargeting>();
            Console.WriteLine($"  last projectile: speed {projectile.Speed}, damage {projectile.m_maxDamage}, light {projectile.LightColor} range {projectile.LightRange}, hit at {projectile.m_vfxHit.m_position}");
            break;
    }
}
