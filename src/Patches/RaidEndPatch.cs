using EFT.UI.SessionEnd;
using HarmonyLib;
using SPT.Reflection.Patching;
using System.Reflection;
using WeekendDropsUI.Integration;

namespace WeekendDropsUI.Patches
{
    // Fires when SessionResultExitStatus initializes at the end of a raid and
    // hands off to RaidStatus.OnRaidEnded.
    public class RaidEndPatch : ModulePatch
    {
        protected override MethodBase GetTargetMethod() =>
            AccessTools.Method(typeof(SessionResultExitStatus), "Awake");

        /// <summary>
        /// Runs after the original Awake, so the exit screen is already set up when the raid state
        /// resets.
        /// </summary>
        [PatchPostfix]
        private static void PatchPostfix()
        {
            RaidStatus.OnRaidEnded();
        }
    }
}
