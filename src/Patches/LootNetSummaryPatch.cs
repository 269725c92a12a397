/*
 * A Harmony postfix on LootNET's raid tracker adds one localized line with this raid's challenge
 * GP, grouped with N0 separators, to the summary lines the tracker returns.
 */
using HarmonyLib;
using SPT.Reflection.Patching;
using System.Collections.Generic;
using System.Reflection;
using WeekendDropsUI.Integration;

namespace WeekendDropsUI.Patches
{
    // Adds this raid's challenge GP to LootNET's raid summary.
    public class LootNetSummaryPatch : ModulePatch
    {
        protected override MethodBase GetTargetMethod() =>
            AccessTools.Method("LootNet.Services.RaidTracker:GetSummaryLines");

        [PatchPostfix]
        private static void PatchPostfix(List<string> __result)
        {
            // Nothing is added when the tracker returns null or this raid earned no GP.
            if (__result != null && RaidGpLedger.ChallengeGpThisRaid > 0)
                __result.Add(Loc.T("ui.lootnet.challengeGp", RaidGpLedger.ChallengeGpThisRaid.ToString("N0")));
        }
    }
}
