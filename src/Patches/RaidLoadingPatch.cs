using EFT;
using HarmonyLib;
using SPT.Reflection.Patching;
using System.Reflection;

namespace WeekendDropsUI.Patches
{
    // Fires when the game starts loading into a raid, so the loading panel can show.
    public class RaidLoadingPatch : ModulePatch
    {
        protected override MethodBase GetTargetMethod() =>
            AccessTools.Method(typeof(MainApplication), "InternalStartGame");

        [PatchPrefix]
        private static void PatchPrefix()
        {
            RaidStatus.IsLoadingIntoRaid = true;
        }
    }
}
