using EFT;
using HarmonyLib;
using SPT.Reflection.Patching;
using System.Reflection;

namespace WeekendDropsUI.Patches
{
    // Reports the raid's outcome when the game ends it; an extract or a run-through counts as survived.
    public class RaidResultPatch : ModulePatch
    {
        protected override MethodBase GetTargetMethod() =>
            AccessTools.Method(typeof(LocalGame), "Stop");

        [PatchPostfix]
        private static void PatchPostfix(ExitStatus exitStatus, float playTime)
        {
            Plugin.ReportRaidResult(exitStatus == ExitStatus.Survived || exitStatus == ExitStatus.Runner, playTime);
        }
    }
}
