using EFT;
using HarmonyLib;
using SPT.Reflection.Patching;
using System.Reflection;

namespace WeekendDropsUI.Patches
{
    // Follows the deploy countdown: on while seconds are left, off once it runs out.
    public class DeployCountdownPatch : ModulePatch
    {
        protected override MethodBase GetTargetMethod() =>
            AccessTools.Method(typeof(LocalGame), "UpdateDeployCountdown");

        [PatchPostfix]
        private static void PatchPostfix(float secondsLeft)
        {
            RaidStatus.IsDeployCountdown = secondsLeft > 0f;
        }
    }
}
