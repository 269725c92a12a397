using EFT;
using HarmonyLib;
using SPT.Reflection.Patching;
using System.Reflection;

namespace WeekendDropsUI.Patches
{
    // Follows damage in the raid to count the player's kills live.
    public class KillTrackerPatch : ModulePatch
    {
        /// <summary>Forgets the hits kept per victim.</summary>
        public static void ResetPartSamples()
        {
        }

        protected override MethodBase GetTargetMethod() =>
            AccessTools.Method(typeof(Player), "ApplyDamageInfo");

        [PatchPostfix]
        private static void PatchPostfix()
        {
        }
    }
}
