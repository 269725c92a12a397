using System;
using System.Collections.Generic;
using WeekendDropsUI.Integration;
using WeekendDropsUI.Models;
using WeekendDropsUI.Patches;

namespace WeekendDropsUI.Services
{
    /// <summary>
    /// Per-raid kill counters feeding challenge progress. StartRaid resets them at every raid start.
    /// </summary>
    public static class InRaidProgressTracker
    {
        public static int ScavKills;
        public static int PmcKills;
        public static int BossKills;
        public static int Headshots;
        public static int GrenadeKills;
        public static int CultistKills;
        public static int PriestKills;
        public static int RaiderKills;
        public static int RogueKills;
        public static int MeleeKills;
        public static int LegKills;
        public static int ArmKills;
        public static int StomachKills;
        public static int ModifierKills;
        public static int SuppressedKills;
        public static int OpticKills;
        public static int IronSightKills;

        /// <summary>
        /// Distance of each kill this raid, kept per kill instead of as a flat count because each
        /// challenge can set its own distance threshold. Capped at DistanceSampleLimit entries.
        /// </summary>
        public static readonly List<int> KillDistances = new List<int>();
        public static int LongestKillMeters;

        /// <summary>Kills per weapon class this raid.</summary>
        public static readonly Dictionary<string, int> WeaponClassKills = new Dictionary<string, int>();

        /// <summary>Role of every boss killed this raid.</summary>
        public static readonly List<string> BossRoles = new List<string>();

        /// <summary>Weapon class counted by ModifierKills; empty when none is set.</summary>
        public static string ModifierWeapClass = "";

        public static string RaidId = "";
        public static string Location = "";

        public enum SightKind
        {
            None = 0,
            Iron = 1,
            Optic = 2,
        }

        // Legacy PlayerPrefs slot for the longest shot; read once and deleted by TakeLegacyLongestShot.
        private const string LegacyLongestShotPrefKey = "WeekendDrops_LongestShot";

        // Personal-best fanfare fires only at or above this distance, so trivial close-range
        // "records" (e.g. 20m -> 35m) never celebrate.
        private const int LongestShotFloor = 100;

        /// <summary>Fired when a kill strictly beats the personal best, at or above the floor:
        /// (newMeters, previousRecord).</summary>
        public static event Action<int, int> OnLongestShot;

        // In-memory personal bests, seeded by SyncRecords.
        private static readonly Dictionary<string, double> Records = new Dictionary<string, double>();
        public static double PersonalBest(string recordId)
        {
            // An unknown record id reads as 0.
            double v; return Records.TryGetValue(recordId, out v) ? v : 0;
        }
        /// <summary>
        /// Truncates toward zero, e.g. 152.9 becomes 152.
        /// </summary>
        public static int PersonalBestMeters => (int)PersonalBest(RecordIds.LongestKill);

        /// <summary>
        /// Seed the personal bests from the server's records state so the first new-record check
        /// compares against the real best rather than 0.
        /// </summary>
        public static void SyncRecords(RecordsStateDto state)
        {
            if (state?.Records == null) return;
            foreach (var rec in state.Records)
            {
                // Server values overwrite local ones, even when lower.
                Records[rec.Id] = rec.Value;
            }
        }

        /// <summary>
        /// One-time migration from the legacy PlayerPrefs slot: the key is deleted once read, and the
        /// value is adopted only when it beats the current best.
        /// </summary>
        public static int TakeLegacyLongestShot()
        {
            int legacy = UnityEngine.PlayerPrefs.GetInt(LegacyLongestShotPrefKey, 0);
            // Zero or a missing key means nothing to migrate; the key is then left in place.
            if (legacy <= 0) return 0;

            UnityEngine.PlayerPrefs.DeleteKey(LegacyLongestShotPrefKey);
            UnityEngine.PlayerPrefs.Save();

            // The key is already gone at this point, so a legacy value that does not beat the best
            // is discarded for good.
            if (legacy <= PersonalBestMeters) return 0;
            Records[RecordIds.LongestKill] = legacy;
            return legacy;
        }

        /// <summary>Raised once per kill with the challenge flags it satisfies.</summary>
        public static event Action<string[]> OnKill;

        /// <summary>Raised with the victim's role when one is known.</summary>
        public static event Action<string> OnKillRole;

        /// <summary>Raised when one of the contract's crew dies.</summary>
        public static event Action<string> OnContractCrewDeath;

        /// <summary>True when the current raid is a Scav raid.</summary>
        public static bool IsScavRaid;

        /// <summary>Latest positive loot value sampled this raid.</summary>
        public static int LootValue;

        /// <summary>
        /// Zero every per-raid counter.
        /// </summary>
        public static void Reset()
        {
            Headshots = GrenadeKills = CultistKills = PriestKills = PmcKills = ScavKills = BossKills = 0;
            RaiderKills = RogueKills = 0;
            MeleeKills = LegKills = ArmKills = StomachKills = 0;
            ModifierKills = 0;
            SuppressedKills = OpticKills = IronSightKills = 0;
            KillDistances.Clear();
            WeaponClassKills.Clear();
            BossRoles.Clear();
            LongestKillMeters = 0;
            LootValue = 0;
        }

        /// <summary>Keep the latest loot value; non-positive samples are ignored.</summary>
        public static void SampleLootValue(int value)
        {
            if (value > 0) LootValue = value;
        }

        /// <summary>Begin a new raid: reset the counters and record the raid's id, location and side.</summary>
        public static void StartRaid(string location, bool isScavRaid)
        {
            Reset();
            // Other per-raid state is reset here too, not in Reset, so Reset alone does not clear
            // it.
            RaidGpLedger.Reset();
            KillTrackerPatch.ResetPartSamples();
            // A fresh id every raid, even on the same map.
            RaidId = Guid.NewGuid().ToString("N");
            Location = location ?? "";
            IsScavRaid = isScavRaid;
        }

        /// <summary>
        /// Register a kill: bump the matching counters and publish its challenge flags.
        /// </summary>
        public static void RegisterKill(bool isScav, bool isPmc, bool isBoss,
            bool headshot, bool grenade, bool isCultist = false, bool isPriest = false,
            bool isRaider = false, bool isRogue = false, bool melee = false, string role = "",
            bool legs = false, bool arms = false, bool stomach = false, string weapClass = null, bool suppressed = false, SightKind sight = SightKind.None, int distanceMeters = 0)
        {
            var flags = new List<string>(8);

            if (isBoss)
            {
                BossKills++;
                flags.Add("KillBoss");
                // A null role is stored as "" so the role list never holds null.
                BossRoles.Add(role ?? "");
            }
            else if (isPmc)
            {
                PmcKills++;
                flags.Add("KillPMCs");
            }
            else if (isScav)
            {
                ScavKills++;
                flags.Add("KillScavs");
            }
            if (isCultist)
            {
                CultistKills++;
                flags.Add("KillCultists");
            }
            if (isPriest)
            {
                PriestKills++;
                flags.Add("KillPriest");
            }
            if (isRaider)
            {
                RaiderKills++;
                flags.Add("KillRaiders");
            }
            if (isRogue)
            {
                RogueKills++;
                flags.Add("KillRogues");
            }
            if (melee)
            {
                MeleeKills++;
                flags.Add("MeleeKills");
            }
            if (headshot)
            {
                Headshots++;
                flags.Add("KillHeadshots");
            }
            if (grenade)
            {
                GrenadeKills++;
                flags.Add("GrenadeKills");
            }

            if (legs) { LegKills++; flags.Add("KillLegs"); }
            if (arms) { ArmKills++; flags.Add("KillArms"); }
            if (stomach) { StomachKills++; flags.Add("KillStomach"); }
            if (suppressed)
            {
                SuppressedKills++;
                flags.Add("KillsSuppressed");
            }
            if (sight == SightKind.Optic) { OpticKills++; flags.Add("KillsWithOptic"); }
            if (sight == SightKind.Iron) { IronSightKills++; flags.Add("KillsIronSights"); }
            // Samples stop at DistanceSampleLimit; later kills then add no distance flags, though
            // the longest-kill tracking below still runs.
            if (distanceMeters > 0 && KillDistances.Count < DistanceSampleLimit)
            {
                KillDistances.Add(distanceMeters);
                flags.Add("KillsAtDistance");
                flags.Add("KillsAtDistanceSingleRaid");
            }

            // This runs even when the sample cap is full, so the running max and the personal best
            // keep updating.
            if (distanceMeters > LongestKillMeters)
            {
                LongestKillMeters = distanceMeters; // in-raid running max
                RecordPersonalBest(distanceMeters); // every in-raid max is one candidate for the personal best
            }

            if (!string.IsNullOrEmpty(weapClass))
            {
                int prev;
                WeaponClassKills.TryGetValue(weapClass, out prev);
                WeaponClassKills[weapClass] = prev + 1;
                flags.Add("KillsWithWeaponClass");
            }

            // A null or differently cased weapon class is compared case-insensitively; an empty
            // ModifierWeapClass never counts.
            if (!string.IsNullOrEmpty(ModifierWeapClass) &&
                string.Equals(weapClass, ModifierWeapClass, StringComparison.OrdinalIgnoreCase))
            {
                ModifierKills++;
            }

            // Added to every kill, whatever else it matched.
            flags.Add("KillsSingleRaid");

            OnKill?.Invoke(flags.ToArray());
            // The role event fires after OnKill and only when the role is non-empty.
            if (!string.IsNullOrEmpty(role)) OnKillRole?.Invoke(role);
        }

        private static void RecordPersonalBest(int meters)
        {
            int prev = PersonalBestMeters; // read BEFORE updating, so the event below sees the previous best.
            // Both the floor and a strict beat are required, e.g. with a best of 150, a 150 m kill
            // does nothing, 151 m sets the record, and 90 m never does.
            if (meters < LongestShotFloor || meters <= prev) return;
            Records[RecordIds.LongestKill] = meters;
            OnLongestShot?.Invoke(meters, prev);
        }

        /// <summary>Called with the deceased's role when the victim was one of the contract's crew.</summary>
        public static void RegisterContractCrewDeath(string role)
        {
            if (!string.IsNullOrEmpty(role)) OnContractCrewDeath?.Invoke(role);
        }

        public static int DeltaFor(IChallengeProgress c)
        {
            return c == null ? 0 : DeltaForType(c.Type, c.MinDistanceMeters, c.TargetWeaponClass, c.TargetBoss);
        }

        public static int DeltaForType(string type, int minDistanceMeters = 0, string targetWeaponClass = null, string targetBoss = null)
        {
            switch (type)
            {
                case "KillsWithWeaponClass":
                    if (string.IsNullOrEmpty(targetWeaponClass)) return 0;
                    // Case-insensitive: the target comes from server data at an unknown casing.
                    foreach (var kv in WeaponClassKills)
                        if (string.Equals(kv.Key, targetWeaponClass, StringComparison.OrdinalIgnoreCase)) return kv.Value;
                    return 0;
                case "KillsSuppressed":
                    return SuppressedKills;
                case "KillsWithOptic":
                    return OpticKills;
                case "KillsIronSights":
                    return IronSightKills;
                case "KillsAtDistance":
                case "KillsAtDistanceSingleRaid":
                {
                    int n = 0;
                    // The threshold is inclusive, e.g. kills at 50, 120 and 200 with min 120 give
                    // 2.
                    for (int i = 0; i < KillDistances.Count; i++) if (KillDistances[i] >= minDistanceMeters) n++;
                    return n;
                }
                case "KillScavs":
                    return ScavKills;
                case "KillPMCs":
                    return PmcKills;
                case "KillBoss":
                {
                    // With no target boss every boss kill counts; otherwise only the matching
                    // roles do.
                    if (string.IsNullOrEmpty(targetBoss)) return BossKills;
                    int matched = 0;
                    for (int i = 0; i < BossRoles.Count; i++) if (BossId.Matches(BossRoles[i], targetBoss)) matched++;
                    return matched;
                }
                case "KillHeadshots":
                    return Headshots;
                case "KillHeadshotsSingleRaid":
                    return Headshots;
                case "GrenadeKills":
                    return GrenadeKills;
                case "KillCultists":
                    return CultistKills;
                case "KillPriest":
                    return PriestKills;
                case "KillRaiders":
                    return RaiderKills;
                case "KillRogues":
                    return RogueKills;
                case "MeleeKills":
                    return MeleeKills;
                case "KillLegs": return LegKills;
                case "KillArms": return ArmKills;
                case "KillStomach": return StomachKills;
                case "KillsSingleRaid":
                case "KillsCumulative":
                    // Cultist, priest and other flag counters are left out because each kill
                    // already sits in one of these totals.
                    return ScavKills + PmcKills + BossKills + RaiderKills + RogueKills;
                case "KillPMCsSingleRaid":
                    return PmcKills;
                case "KillScavsSingleRaid":
                    return ScavKills;
                case "ScavKills":
                case "ScavKillsSingleRaid":
                    // Kills made while playing as a Scav; nothing counts on a PMC raid.
                    return IsScavRaid
                        ? ScavKills + PmcKills + BossKills + RaiderKills + RogueKills
                        : 0;
                default:
                    // An unknown type contributes nothing rather than throwing.
                    return 0;
            }
        }

        /// <summary>Cap on distance samples kept per raid.</summary>
        private const int DistanceSampleLimit = 200;
    }
}
