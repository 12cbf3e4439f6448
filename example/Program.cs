// The host's part: loads the plug-ins as the game's loader does, then plays a short session in the
// game stand-in and prints what the plug-ins changed.
using System;
using System.IO;
using BepInEx.IL2CPP;
using BulletWeaponPlus;
using GameData;
using GTFO.API;
using MTFO.Managers;

var gameFolder = args.Length > 0 ? args[0] : "game";
ConfigManager.CustomPath = Path.Combine(gameFolder, "Custom");
IL2CPPChainloader.LoadPlugins(gameFolder, typeof(RunAndGun.BasePlugin).Assembly, typeof(OldBioADS.EntryPoint).Assembly, typeof(Plugin).Assembly);
GameDataInit.Initialize();
AssetAPI.InvokeOnStartupAssetsLoaded();
Console.WriteLine($"settings file: {CustomDatablockManager.FilePath}, archetype IDs kept: [{string.Join(", ", CustomDatablockManager.Settings.Keys)}]");

var player = StandInLevel.Build();
new PLOC_Run(player).Enter();
Console.WriteLine($"run: item down {player.FPItemHolder.ItemDownTrigger}, running {player.Locomotion.IsRunning}");
new PLOC_Fall(player).Enter();
Console.WriteLine($"fall: item down {player.FPItemHolder.ItemDownTrigger}, running {player.Locomotion.IsRunning}");

player.FPItemHolder.ItemAimTrigger = true;
StandInLevel.BioTracker.UpdateTagProgress();
Console.WriteLine($"bio tracker: saw aiming {StandInLevel.BioTracker.m_TaggedWhileAiming}, aiming after {player.FPItemHolder.ItemAimTrigger}");

var fps = GameDataBlockBase<ItemFPSSettingsDataBlock>.GetBlock(10);
Console.WriteLine($"item FPS settings 10: zoom position {fps.localPosZoom}, zoom rotation {fps.localRotZoom}");
Console.WriteLine($"item 28: crosshair when aiming {GameDataBlockBase<ItemDataBlock>.GetBlock(28).ShowCrosshairWhenAiming}");
