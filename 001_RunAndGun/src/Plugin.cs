/*
 * Registers a plugin that, on load, applies Harmony postfixes to the Enter methods of the fall and
 * run locomotion states. Each postfix clears the owner's item-holder down trigger and then the
 * locomotion running flag.
 */
using BepInEx;
using BepInEx.IL2CPP;
using BepInEx.Logging;
using HarmonyLib;

namespace RunAndGun
{
    [BepInPlugin("com.modauthor.RunAndGun", "RunAndGun", "1.0.0")]
    [BepInProcess("GTFO.exe")]
    public class BasePlugin : BepInEx.IL2CPP.BasePlugin
    {
        /// <summary>
        /// Static so other code can reach the logger; it stays null until Load assigns it.
        /// </summary>
        public static ManualLogSource Console { get; set; }
        public override void Load()
        {
            Console = Log;
            var harmony = new Harmony("com.modauthor.RunAndGun");
            // PatchAll applies every HarmonyPatch-attributed class in this assembly, here both
            // classes below.
            harmony.PatchAll();
            Console.LogMessage("Patching complete");
        }
    }

    [HarmonyPatch(typeof(PLOC_Fall), nameof(PLOC_Fall.Enter))]
    public class Patch_PLOC_Fall
    {
        /// <summary>
        /// As a postfix this runs after the original Enter, so its assignments override whatever
        /// Enter set.
        /// </summary>
        public static void Postfix(PLOC_Fall __instance)
        {
            // A null item holder returns early, so IsRunning is then left unchanged as well.
            if (__instance.m_owner.FPItemHolder == null) return;
            __instance.m_owner.FPItemHolder.ItemDownTrigger = false;
            if (__instance.m_owner.Locomotion == null) return;
            __instance.m_owner.Locomotion.IsRunning = false;
        }

    }

    [HarmonyPatch(typeof(PLOC_Run), nameof(PLOC_Run.Enter))]
    public class Patch_PLOC_Run
    {
        public static void Postfix(PLOC_Run __instance)
        {
            // Same steps and early-return order as the fall patch.
            if (__instance.m_owner.FPItemHolder == null) return;
            __instance.m_owner.FPItemHolder.ItemDownTrigger = false;
            if (__instance.m_owner.Locomotion == null) return;
            __instance.m_owner.Locomotion.IsRunning = false;
        }

    }
    
}
