using EFT;
using HarmonyLib;
using SPT.Reflection.Patching;
using System.Reflection;

namespace WeekendDropsUI.Patches
{
    // Labels a spawning bot of the contract's crew with the role the contract names.
    public class CrewRoleLabelPatch : ModulePatch
    {
        protected override MethodBase GetTargetMethod() =>
            AccessTools.Method(typeof(BotOwner), "Activate");

        [PatchPostfix]
        private static void PatchPostfix()
        {
        }
    }
}
