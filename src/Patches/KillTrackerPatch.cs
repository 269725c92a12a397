using EFT;
using HarmonyLib;
using SPT.Reflection.Patching;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using WeekendDropsUI.Services;

namespace WeekendDropsUI.Patches
{
    // Follows damage in the raid: the hit that kills a player counts as your kill when you dealt it,
    // with the flags of the victim, the hit and the weapon; other deaths go to the contract tally.
    public class KillTrackerPatch : ModulePatch
    {
        // The body part of each victim's latest hit, by profile id.
        private static readonly Dictionary<string, EBodyPart> _partSamples = new Dictionary<string, EBodyPart>();

        /// <summary>Forgets the hits kept per victim.</summary>
        public static void ResetPartSamples()
        {
            _partSamples.Clear();
        }

        protected override MethodBase GetTargetMethod() =>
            AccessTools.Method(typeof(Player), "ApplyDamageInfo");

        [PatchPrefix]
        private static void PatchPrefix(Player __instance, out bool __state)
        {
            __state = __instance.IsAlive;
        }

        [PatchPostfix]
        private static void PatchPostfix(Player __instance, DamageInfo damageInfo, EBodyPart bodyPartType, bool __state)
        {
            if (!RaidStatus.IsInRaid || __instance.IsYourPlayer) return;
            _partSamples[__instance.ProfileId] = bodyPartType;
            // Only the hit that takes a living player down is a kill.
            if (!__state || __instance.IsAlive) return;
            var part = _partSamples[__instance.ProfileId];
            _partSamples.Remove(__instance.ProfileId);

            var role = __instance.Role ?? "";
            var killer = damageInfo.Player;
            if (killer == null || !killer.IsYourPlayer)
            {
                InRaidProgressTracker.RegisterContractCrewDeath(role);
                return;
            }

            string r = role.ToLowerInvariant();
            bool isBoss = r.StartsWith("boss");
            bool isCultist = r.StartsWith("sectant");
            bool isRaider = r == "pmcbot";
            bool isRogue = r == "exusec";
            // A crew bot the backend made as a PMC keeps its side under the contract's label; the label decides.
            bool isPmc = __instance.Side != EPlayerSide.Savage && !isBoss && !isCultist && !isRaider && !isRogue;
            // Boss guards and cultists count as Scavs; raiders and rogues have kill totals of their own.
            bool isScav = !isPmc && !isBoss && !isRaider && !isRogue;
            var weapon = damageInfo.Weapon;
            var sight = weapon == null ? InRaidProgressTracker.SightKind.None
                : weapon.HasOptic ? InRaidProgressTracker.SightKind.Optic : InRaidProgressTracker.SightKind.Iron;
            int meters = Mathf.RoundToInt(Vector3.Distance(killer.Position, __instance.Position));

            InRaidProgressTracker.RegisterKill(isScav, isPmc, isBoss,
                headshot: part == EBodyPart.Head,
                grenade: damageInfo.DamageType == EDamageType.GrenadeFragment || damageInfo.DamageType == EDamageType.Explosion,
                isCultist: isCultist, isPriest: r == "sectantpriest", isRaider: isRaider, isRogue: isRogue,
                melee: damageInfo.DamageType == EDamageType.Melee, role: role,
                legs: part == EBodyPart.LeftLeg || part == EBodyPart.RightLeg,
                arms: part == EBodyPart.LeftArm || part == EBodyPart.RightArm,
                stomach: part == EBodyPart.Stomach,
                weapClass: weapon?.WeapClass, suppressed: weapon != null && weapon.HasSuppressor, sight: sight,
                distanceMeters: meters);
        }
    }
}
