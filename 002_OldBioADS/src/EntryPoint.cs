/*
 * Registers the plugin, copies two config switches that default to true into static fields, then
 * applies every Harmony patch in this assembly.
 */
using BepInEx;
using BepInEx.IL2CPP;
using BepInEx.Configuration;
using HarmonyLib;

namespace OldBioADS;


[BepInPlugin("GTFO.OldBioADS", "OldBioADS", "1.0.0")]
public class EntryPoint : BasePlugin
{
    public static bool UseLegacyFPS;
    public static bool UseLegacyADSTag;

    Harmony m_Harmony = null!;
    public override void Load()
    {
        UseLegacyFPS = Config.Bind(
                new ConfigDefinition("Bio-ADS", "UseLegacyFPS"),
                true,
                new ConfigDescription("Using old ADS Screen Position?")).Value;
        UseLegacyADSTag = Config.Bind(
                new ConfigDefinition("Bio-ADS", "UseLegeacyADSTagging"),
                true,
                new ConfigDescription("Using old ADS Tagging system? (ADS does not tag single enemy)")).Value;

        // The settings are read first, so patches that check these fields on each call never see
        // their default false.
        m_Harmony = new Harmony("GTFO.OldBioADS");
        m_Harmony.PatchAll();
    }
}
