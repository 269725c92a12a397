using EFT.Airdrop;
using HarmonyLib;
using SPT.Reflection.Patching;
using System.Reflection;
using UnityEngine;
using WeekendDropsUI.Services;

namespace WeekendDropsUI.Patches
{
    // Steers where a crate comes down: the Supply Run's drop goes to its point, and every drop is
    // kept off roofs when "Keep airdrops reachable" is on.
    public class AirdropContractPatch : ModulePatch
    {
        private static bool _supplyRunPlaced;

        /// <summary>Allows the Supply Run to take the next drop again.</summary>
        public static void ResetForRaid()
        {
            _supplyRunPlaced = false;
        }

        protected override MethodBase GetTargetMethod() =>
            AccessTools.Method(typeof(AirdropBox), "ChooseDropPoint");

        [PatchPostfix]
        private static void PatchPostfix(ref Vector3 __result)
        {
            // One Supply Run drop per raid, and only on the contract's map.
            if (RaidAirdrop.Active && !_supplyRunPlaced && RaidAirdrop.MapMatches(InRaidProgressTracker.Location))
            {
                _supplyRunPlaced = true;
                __result = new Vector3(RaidAirdrop.X, RaidAirdrop.Y, RaidAirdrop.Z);
            }

            var verdict = AirdropLanding.TryFix(__result, out var landing);
            if (verdict == AirdropLanding.Result.Disabled) return;
            Plugin.Log?.LogInfo($"[WeekendDrops] Airdrop landing check: {verdict} at ({__result.x:F0}, {__result.z:F0})" +
                (verdict == AirdropLanding.Result.Moved ? $" -> ({landing.x:F0}, {landing.z:F0})" : ""));
            if (verdict == AirdropLanding.Result.Moved) __result = landing;
        }
    }
}
