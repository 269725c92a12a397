using EFT;
using HarmonyLib;
using SPT.Reflection.Patching;
using System.Reflection;
using WeekendDropsUI.Services;

namespace WeekendDropsUI.Patches
{
    // Fires once the player is in the raid: loading is over and the raid's tally starts.
    public class RaidStartPatch : ModulePatch
    {
        protected override MethodBase GetTargetMethod() =>
            AccessTools.Method(typeof(LocalGame), "OnGameStarted");

        [PatchPostfix]
        private static void PatchPostfix(LocalGame __instance)
        {
            RaidStatus.IsLoadingIntoRaid = false;
            RaidStatus.IsDeployCountdown = false;
            RaidStatus.IsInRaid = true;
            InRaidProgressTracker.StartRaid(__instance.Location, __instance.IsScav);
        }
    }
}
