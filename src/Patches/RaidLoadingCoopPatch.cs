using EFT;
using HarmonyLib;
using SPT.Reflection.Patching;
using System.Reflection;

namespace WeekendDropsUI.Patches
{
    // The co-op path loads through its own stage; it counts as loading into the raid too.
    public class RaidLoadingCoopPatch : ModulePatch
    {
        protected override MethodBase GetTargetMethod() =>
            AccessTools.Method(typeof(LocalGame), "method_37");

        [PatchPrefix]
        private static void PatchPrefix()
        {
            RaidStatus.IsLoadingIntoRaid = true;
        }
    }
}
