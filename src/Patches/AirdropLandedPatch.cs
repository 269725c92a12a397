using EFT.Airdrop;
using HarmonyLib;
using SPT.Reflection.Patching;
using System.Reflection;
using UnityEngine;
using WeekendDropsUI.Services;

namespace WeekendDropsUI.Patches
{
    // When a crate lands: one left hanging in the air is put on the ground, and a watched Supply
    // Run delivery reports that it arrived.
    public class AirdropLandedPatch : ModulePatch
    {
        protected override MethodBase GetTargetMethod() =>
            AccessTools.Method(typeof(AirdropBox), "OnLanded");

        [PatchPostfix]
        private static void PatchPostfix(AirdropBox __instance)
        {
            var crate = __instance.transform.position;
            if (AirdropUnstick.TryGround(crate, __instance.GetComponents<Collider>(), out var grounded))
            {
                __instance.transform.position = grounded;
                Plugin.Log?.LogInfo($"[WeekendDrops] Airdrop was hanging at {crate.y:F1} m; put down at {grounded.y:F1} m");
            }
            if (RaidAirdrop.AwaitingLanding) RaidAirdrop.JustLanded = true;
        }
    }
}
