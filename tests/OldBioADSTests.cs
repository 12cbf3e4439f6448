/*
 * Checks the OldBioADS plug-in as Host loaded it. It covers the config file and the static flags
 * it sets, how the bio tracker tags while the aim trigger is held, and the aim position and
 * crosshair values it writes into game data. Host.Start gives each test fresh game data and a
 * fresh level, so block changes from one test are rebuilt for the next. The last test unpatches
 * the plug-in's Harmony id, loads it again from a folder whose config turns both options off, and
 * then restores the flags.
 */
extern alias LibHarmony;
using System.IO;
using BepInEx.IL2CPP;
using GameData;
using OldBioADS;
using Xunit;

public class OldBioADSTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so this reset runs before each one.
    /// </summary>
    public OldBioADSTests() => Host.Start();

    [Fact]
    public void SettingsAreWrittenWithTheirDefaults()
    {
        var file = File.ReadAllText(Path.Combine(Host.GameFolder, "BepInEx", "config", "GTFO.OldBioADS.cfg"));
        Assert.Contains("[Bio-ADS]", file);
        Assert.Contains("UseLegacyFPS = True", file);
        Assert.Contains("UseLegeacyADSTagging = True", file);
        Assert.True(EntryPoint.UseLegacyFPS);
        Assert.True(EntryPoint.UseLegacyADSTag);
    }

    [Fact]
    public void BioTrackerSeesNoAimWhileTagging()
    {
        var player = StandInLevel.Build();
        player.FPItemHolder.ItemAimTrigger = true;
        // Tagging must leave m_TaggedWhileAiming false and hand back the aim trigger exactly as it
        // was set.
        StandInLevel.BioTracker.UpdateTagProgress();
        Assert.False(StandInLevel.BioTracker.m_TaggedWhileAiming);
        Assert.True(player.FPItemHolder.ItemAimTrigger);
    }

    [Fact]
    public void GameDataGetsTheLegacyAimPosition()
    {
        var fps = GameDataBlockBase<ItemFPSSettingsDataBlock>.GetBlock(10);
        Assert.Equal(-0.065f, fps.localPosZoom.y);
        Assert.Equal(-14.76f, fps.localRotZoom.x);
        Assert.False(GameDataBlockBase<ItemDataBlock>.GetBlock(28).ShowCrosshairWhenAiming);
    }

    [Fact]
    public void MissingBlockIsSkipped()
    {
        // With the FPS block removed, block 10 is absent, yet block 28 still loses its crosshair.
        // The finally puts the block back for later tests.
        var block10 = GameDataInit.DataFiles.Find(b => b is ItemFPSSettingsDataBlock);
        GameDataInit.DataFiles.Remove(block10);
        try
        {
            GameDataInit.Initialize();
            Assert.Null(GameDataBlockBase<ItemFPSSettingsDataBlock>.GetBlock(10));
            Assert.False(GameDataBlockBase<ItemDataBlock>.GetBlock(28).ShowCrosshairWhenAiming);
        }
        finally { GameDataInit.DataFiles.Add(block10); }
    }

    [Fact]
    public void ConfigFileHoldingFalseTurnsBothOff()
    {
        new LibHarmony::HarmonyLib.Harmony("GTFO.OldBioADS").UnpatchAll("GTFO.OldBioADS");
        var folder = Path.Combine(Host.GameFolder, "off");
        Directory.CreateDirectory(Path.Combine(folder, "BepInEx", "config"));
        File.WriteAllText(Path.Combine(folder, "BepInEx", "config", "GTFO.OldBioADS.cfg"), "[Bio-ADS]\nUseLegacyFPS = false\nUseLegeacyADSTagging = false\n");
        IL2CPPChainloader.LoadPlugins(folder, typeof(EntryPoint).Assembly);
        try
        {
            GameDataInit.Initialize();
            var player = StandInLevel.Build();
            player.FPItemHolder.ItemAimTrigger = true;
            StandInLevel.BioTracker.UpdateTagProgress();
            Assert.True(StandInLevel.BioTracker.m_TaggedWhileAiming);
            // With UseLegacyFPS off, block 10 keeps -0.1 instead of -0.065, and block 28 keeps its
            // crosshair.
            Assert.Equal(-0.1f, GameDataBlockBase<ItemFPSSettingsDataBlock>.GetBlock(10).localPosZoom.y);
            Assert.True(GameDataBlockBase<ItemDataBlock>.GetBlock(28).ShowCrosshairWhenAiming);
        }
        finally { EntryPoint.UseLegacyFPS = EntryPoint.UseLegacyADSTag = true; }
    }
}
