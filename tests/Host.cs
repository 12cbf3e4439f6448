using System;
using System.IO;
using BepInEx.IL2CPP;
using GameData;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Loads the plug-ins once, as the example does, into a game folder of the tests' own.</summary>
static class Host
{
    public static readonly string GameFolder = Path.Combine(Path.GetTempPath(), "plugin-tests-" + Guid.NewGuid());
    public static readonly string LoadLog;

    static Host()
    {
        LoadLog = Capture(() => IL2CPPChainloader.LoadPlugins(GameFolder, typeof(RunAndGun.BasePlugin).Assembly, typeof(OldBioADS.EntryPoint).Assembly));
    }

    /// <summary>Fresh game data, as at the start of a session.</summary>
    public static void Start()
    {
        GameDataInit.Initialize();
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
