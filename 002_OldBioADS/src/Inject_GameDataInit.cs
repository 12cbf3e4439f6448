/*
 * After game data loads, and only when the legacy screen position switch is on, this overwrites
 * the zoomed position and rotation of one FPS settings block and turns off the aiming crosshair on
 * one item block.
 */
using HarmonyLib;
using Gear;
using Player;
using GameData;
using UnityEngine;
using SNetwork;
using Agents;

namespace OldBioADS
{
    /// <summary>
    /// Replicating legacy ADS Screen Positioning
    /// </summary>
    [HarmonyPatch(typeof(GameDataInit), nameof(GameDataInit.Initialize))]
    internal class Inject_GameDataInit
    {
        [HarmonyWrapSafe]
        public static void Postfix()
        {
            if (!EntryPoint.UseLegacyFPS)
                return;

            var block = GameDataBlockBase<ItemFPSSettingsDataBlock>.GetBlock(10);
            // A block that is not found is skipped, and the game data for it stays unchanged.
            if (block is not null)
            {
                block.localPosZoom = new Vector3(0.01f, -0.065f, 0.42f);
                block.localRotZoom = new Vector3(-14.76f, 0.19f, 1.0f);
            }

            var block2 = GameDataBlockBase<ItemDataBlock>.GetBlock(28);
            if (block2 is not null)
            {
                block2.ShowCrosshairWhenAiming = false;
            }
        }
    }
}
