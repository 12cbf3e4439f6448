/*
 * Checks how the BulletWeaponPlus settings file is read. The component types are registered only
 * after startup assets load, a first run writes one disabled default, enabled entries are kept by
 * archetype ID, and a file holding null is rejected. Load writes the given text to
 * AdvancedArchetype.json under the custom path, clears Settings, and returns the console output of
 * Initialize.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Text.Json;
using BulletWeaponPlus;
using MTFO.Managers;
using UnhollowerRuntimeLib;
using UnityEngine;
using Xunit;

public class SettingsTests
{
    public SettingsTests() => Host.Start();

    static string Load(string fileContent)
    {
        File.WriteAllText(Path.Combine(ConfigManager.CustomPath, "ixlevel", "AdvancedArchetype.json"), fileContent);
        CustomDatablockManager.Settings.Clear();
        return Host.Capture(CustomDatablockManager.Initialize);
    }

    [Fact]
    public void LoadRegistersTheComponentTypesOnceStartupAssetsHaveLoaded()
    {
        Assert.Contains("Deserializing custom archetype data", Host.LoadLog);
        // Host checks registration before it invokes the startup-assets event, so false there and
        // true here shows the order.
        Assert.False(Host.RegisteredBeforeStartupAssets);
        foreach (var type in new[] { typeof(BulletWeaponPlus.BulletWeaponPlus), typeof(BulletWeaponPlus_Beam), typeof(BulletWeaponPlus_Throwable), typeof(BulletWeaponPlus_Shooter), typeof(PhysicsProjectile), typeof(Manager_ExplosiveBullets), typeof(Manager_FireRateMod), typeof(Manager_WeaponSilencer) })
            Assert.True(ClassInjector.IsTypeRegisteredInIl2Cpp(type));

        int steps = 0;
        // A routine that yields once finishes within one Frame.Step, so both increments run.
        IEnumerator Routine() { steps++; yield return null; steps++; }
        CoroutineHandler.Add(Routine());
        Frame.Step();
        Assert.Equal(2, steps);
    }

    [Fact]
    public void FirstRunWritesOneDisabledDefault()
    {
        var customPath = ConfigManager.CustomPath;
        // A fresh custom path has no file, so Initialize writes one default entry. Because that
        // entry is disabled, Settings stays empty.
        ConfigManager.CustomPath = Path.Combine(Host.GameFolder, "FirstRun");
        try
        {
            CustomDatablockManager.Settings.Clear();
            Host.Capture(CustomDatablockManager.Initialize);
            var written = JsonSerializer.Deserialize<AdvancedArchetypeDatablock[]>(File.ReadAllText(Path.Combine(ConfigManager.CustomPath, "ixlevel", "AdvancedArchetype.json")));
            Assert.False(Assert.Single(written).InternalEnabled);
            Assert.Empty(CustomDatablockManager.Settings);
        }
        finally { ConfigManager.CustomPath = customPath; }
    }

    [Fact]
    public void EnabledEntriesAreKeptByArchetypeIDFirstWinning()
    {
        // Of the two enabled entries for 1, the first is kept. The disabled entry for 2 is
        // dropped, and trailing commas are accepted.
        Load("""
            [ { "ArchetypeID": 1, "InternalEnabled": true, "InternalName": "first" },
              { "ArchetypeID": 1, "InternalEnabled": true, "InternalName": "second" },
              { "ArchetypeID": 2, "InternalEnabled": false },
              { "ArchetypeID": 3, "InternalEnabled": true, }, ]
            """);
        Assert.Equal(new uint[] { 1, 3 }, CustomDatablockManager.Settings.Keys.OrderBy(k => k));
        Assert.Equal("first", CustomDatablockManager.Settings[1].InternalName);
    }

    [Fact]
    public void NullFileLogsTheErrorAndKeepsNone()
    {
        Assert.Contains("Deserialized content is null", Load("null"));
        Assert.Empty(CustomDatablockManager.Settings);
    }
}
