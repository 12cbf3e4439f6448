using System;
using System.IO;
using BepInEx.IL2CPP;
using BulletWeaponPlus;
using Enemies;
using Gear;
using GameData;
using GTFO.API;
using MTFO.Managers;
using UnhollowerRuntimeLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Loads the plug-ins once, as the example does, into a game folder of the tests' own.</summary>
static class Host
{
    public static readonly string GameFolder = Path.Combine(Path.GetTempPath(), "plugin-tests-" + Guid.NewGuid());
    public static readonly string LoadLog;
    public static readonly bool RegisteredBeforeStartupAssets;

    static Host()
    {
        ConfigManager.CustomPath = Path.Combine(GameFolder, "Custom");
        LoadLog = Capture(() => IL2CPPChainloader.LoadPlugins(GameFolder, typeof(RunAndGun.BasePlugin).Assembly, typeof(OldBioADS.EntryPoint).Assembly, typeof(BulletWeaponPlus.Plugin).Assembly));
        RegisteredBeforeStartupAssets = ClassInjector.IsTypeRegisteredInIl2Cpp(typeof(BulletWeaponPlus.BulletWeaponPlus));
        GameDataInit.Initialize();
        AssetAPI.InvokeOnStartupAssetsLoaded();
    }

    public static EnemyAgent Enemy1 => StandInLevel.Enemies[0];
    public static EnemyAgent Enemy2 => StandInLevel.Enemies[1];

    /// <summary>Fresh game data and a fresh level, as at the start of a session.</summary>
    public static void Start()
    {
        GameDataInit.Initialize();
        StandInLevel.Build();
    }

    /// <summary>A weapon spawned with these settings as its archetype's entry, or with none.</summary>
    public static BulletWeapon Spawn(uint archetypeID, AdvancedArchetypeSettings settings)
    {
        CustomDatablockManager.Settings.Remove(archetypeID);
        if (settings != null) CustomDatablockManager.Settings[archetypeID] = new AdvancedArchetypeDatablock { ArchetypeID = archetypeID, InternalEnabled = true, AdvancedArchetype = settings };
        return StandInLevel.SpawnWeapon(archetypeID);
    }

    public static string Capture(Action action)
    {
        var output = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { action(); }
        finally { Console.SetOut(output); }
        return log.ToString();
    }
}
