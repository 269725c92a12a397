using System;
using Comfort.Common;
using EFT;
using UnityEngine;
using WeekendDropsUI.Patches;

namespace WeekendDropsUI.Services
{
    /// <summary>
    /// The trigger seam for Supply Run: summon the native airdrop sequence at a pinned spot.
    /// The contract patch's raid state is reset first, then the game world is asked for an
    /// airdrop at the given position.
    /// </summary>
    public static class AirdropSummon
    {
        public static void Trigger(Vector3 pos)
        {
            // Failures are only logged with their message; the caller sees no error and no drop.
            try
            {
                var gw = Singleton<GameWorld>.Instance;
                if (gw == null)
                {
                    Plugin.Log?.LogWarning("[WeekendDrops] Supply Run: no GameWorld to summon the airdrop");
                    return;
                }
                // The reset comes before InitAirdrop, so the contract patch's raid state is
                // cleared when the new drop starts.
                AirdropContractPatch.ResetForRaid();
                gw.InitAirdrop(null, true, pos);
                Plugin.Log?.LogInfo($"[WeekendDrops] Supply Run: airdrop summoned at ({pos.x:F0}, {pos.z:F0})");
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"[WeekendDrops] Supply Run airdrop summon error: {ex.Message}");
            }
        }
    }
}
