using EFT;
using HarmonyLib;
using SPT.Reflection.Patching;
using System;
using System.Reflection;
using WeekendDropsUI.Brain;

namespace WeekendDropsUI.Patches
{
    // Labels a spawning bot of the contract's crew with the role the contract names. The backend makes a share
    // of some roles as PMCs, and the kill tracker goes by the label, so such a crew bot would not count.
    public class CrewRoleLabelPatch : ModulePatch
    {
        protected override MethodBase GetTargetMethod() =>
            AccessTools.Method(typeof(BotOwner), "Activate");

        [PatchPostfix]
        private static void PatchPostfix(BotOwner __instance)
        {
            var player = __instance.GetPlayer;
            var wanted = __instance.WaveRole;
            if (player == null || !ContractHold.Holds(wanted)) return;
            if (string.Equals(player.Role, wanted, StringComparison.OrdinalIgnoreCase)) return;
            Plugin.Log?.LogInfo($"[WeekendDrops] Contract bot {player.Nickname} came as {player.Role}; labelled {wanted}");
            player.Role = wanted;
        }
    }
}
