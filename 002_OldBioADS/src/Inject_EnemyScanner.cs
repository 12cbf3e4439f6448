/*
 * Hides the aim flag from each scanner tag update: the prefix saves and clears it, and the postfix
 * restores it, so aiming does not trigger tagging.
 */
using HarmonyLib;
using Gear;
using Player;
using GameData;
using UnityEngine;
using SNetwork;

namespace OldBioADS
{
    /// <summary>
    /// Replicating Legacy ADS tag system
    /// This injection will make ADS trigger fired from "ItemAimTrigger"
    /// </summary>
    [HarmonyPatch(typeof(EnemyScanner), nameof(EnemyScanner.UpdateTagProgress))]
    internal class Inject_EnemyScanner
    {
        private static bool _wasOnAim;
        [HarmonyWrapSafe]
        public static void Prefix(EnemyScanner __instance)
        {
            if (!EntryPoint.UseLegacyADSTag)
                return;

            // One static field holds the saved value for all scanners, so it covers a single
            // update at a time.
            _wasOnAim = __instance.FPItemHolder.ItemAimTrigger;
            __instance.FPItemHolder.ItemAimTrigger = false;
        }

        [HarmonyWrapSafe]
        public static void Postfix(EnemyScanner __instance) 
        {
            if (!EntryPoint.UseLegacyADSTag)
                return;

            __instance.FPItemHolder.ItemAimTrigger = _wasOnAim;
        }
    }
}
