using EFT.UI;
using HarmonyLib;
using SPT.Reflection.Patching;
using System.Reflection;
using WeekendDropsUI.UI;

namespace WeekendDropsUI.Patches
{
    // Adds the Weekend Drops tab each time the inventory screen opens.
    public class InventoryScreenPatch : ModulePatch
    {
        protected override MethodBase GetTargetMethod() =>
            AccessTools.Method(typeof(InventoryScreen), "Show");

        [PatchPostfix]
        private static void PatchPostfix(InventoryScreen __instance)
        {
            InventoryTabInjector.Inject(__instance);
        }
    }
}
