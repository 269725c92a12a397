// Stand-in for the server-side Weekend Drops mod: the raid-end report. Adds the raid's counts to the
// weekly and daily challenges of the matching types, pays the weekend's per-kill modifier and keeps the
// personal records.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace WeekendDrops.Server
{
    public sealed partial class BackendServer
    {
        private static readonly Dictionary<string, string> RecordUnits = new Dictionary<string, string>
        {
            ["longestKill"] = "Meters",
            ["mostKillsRaid"] = "Count",
            ["mostHeadshotsRaid"] = "Count",
            ["mostPmcKillsRaid"] = "Count",
            ["bestExtractValue"] = "Roubles",
            ["longestExtractStreak"] = "Streak",
        };

        // gpEarned is what the dailies completed by this raid are worth; they are paid when claimed.
        private static object RaidEnd(ServerState s, JObject b)
        {
            var r = b.ToObject<RaidReport>(Json);
            // An explicit null list reads as empty.
            r.KillDistances ??= new List<int>();
            r.BossRoles ??= new List<string>();
            r.WeaponClassKills ??= new Dictionary<string, int>();
            foreach (var c in s.Weekly.Challenges) Advance(c, r);
            int gp = 0;
            foreach (var d in s.Daily.Challenges)
                if (Advance(d, r)) gp += d.GpReward;
            var mod = s.Weekly.Modifier;
            if (mod != null) Earn(s, Math.Min(ModifierKills(mod, r), mod.MaxKillsPerRaid) * mod.GpPerKill);
            return new { gpEarned = gp, records = BeatRecords(s, r) };
        }

        // The raid's kills that a per-kill modifier pays for; the report carries no count for LongRangeKill.
        private static int ModifierKills(Modifier m, RaidReport r)
        {
            switch (m.Kind)
            {
                case "WeaponClass": return r.ModifierKills;
                case "HeadshotKill": return r.Headshots;
                case "MeleeKill": return r.MeleeKills;
                case "GrenadeKill": return r.GrenadeKills;
                case "SuppressedKill": return r.SuppressedKills;
                default: return 0;
            }
        }

        // True when this raid completed the challenge. Progress stops at the target.
        private static bool Advance(Challenge c, RaidReport r)
        {
            if (c.Completed || c.Target <= 0) return false;
            int delta = Delta(c, r);
            if (delta <= 0) return false;
            // A single-raid challenge keeps the best raid, not a running total.
            int next = c.Type.EndsWith("SingleRaid", StringComparison.Ordinal) ? Math.Max(c.Current, delta) : c.Current + delta;
            c.Current = Math.Min(next, c.Target);
            c.Completed = c.Current >= c.Target;
            return c.Completed;
        }

        // Boss names compare without case and without the spawn role's "boss" prefix ("bossKilla" = "Killa").
        private static string BossCanon(string s)
        {
            string c = (s ?? "").Trim().ToLowerInvariant();
            return c.StartsWith("boss") && c.Length > 4 ? c.Substring(4) : c;
        }

        // The raid's count for a challenge type, as the client's live tracker counts it.
        private static int Delta(Challenge c, RaidReport r)
        {
            int allKills = r.ScavKills + r.PmcKills + r.BossKills + r.RaiderKills + r.RogueKills;
            switch (c.Type)
            {
                case "KillScavs": case "KillScavsSingleRaid": return r.ScavKills;
                case "KillPMCs": case "KillPMCsSingleRaid": return r.PmcKills;
                case "KillHeadshots": case "KillHeadshotsSingleRaid": return r.Headshots;
                case "KillsSingleRaid": case "KillsCumulative": return allKills;
                case "KillBoss":
                    return string.IsNullOrEmpty(c.TargetBoss)
                        ? r.BossKills
                        : r.BossRoles.Count(role => role != "" && BossCanon(role) == BossCanon(c.TargetBoss));
                case "KillsAtDistance": case "KillsAtDistanceSingleRaid":
                    return r.KillDistances.Count(d => d >= c.MinDistanceMeters);
                case "KillsWithWeaponClass":
                    return string.IsNullOrEmpty(c.TargetWeaponClass) ? 0
                        : r.WeaponClassKills.Where(kv => string.Equals(kv.Key, c.TargetWeaponClass, StringComparison.OrdinalIgnoreCase)).Sum(kv => kv.Value);
                case "KillsSuppressed": return r.SuppressedKills;
                case "KillsWithOptic": return r.OpticKills;
                case "KillsIronSights": return r.IronSightKills;
                case "GrenadeKills": return r.GrenadeKills;
                case "KillCultists": return r.CultistKills;
                case "KillPriest": return r.PriestKills;
                case "KillRaiders": return r.RaiderKills;
                case "KillRogues": return r.RogueKills;
                case "MeleeKills": return r.MeleeKills;
                case "KillLegs": return r.LegKills;
                case "KillArms": return r.ArmKills;
                case "KillStomach": return r.StomachKills;
                // Scav-raid challenges count only while playing as a Scav.
                case "ScavKills": case "ScavKillsSingleRaid": return r.IsScavRaid ? allKills : 0;
                case "ScavRaids": return r.IsScavRaid ? 1 : 0;
                case "ScavExtract": return r.IsScavRaid && r.Survived ? 1 : 0;
                default: return 0;
            }
        }

        private static Record FindRecord(RecordsState rs, string id)
        {
            var rec = rs.Records.FirstOrDefault(x => x.Id == id);
            if (rec != null || !RecordUnits.TryGetValue(id, out var unit)) return rec;
            rec = new Record { Id = id, Unit = unit };
            rs.Records.Add(rec);
            return rec;
        }

        // Each record the raid beat pays GpPerBeat; the reply carries what this beat paid.
        private static List<Record> BeatRecords(ServerState s, RaidReport r)
        {
            var rs = s.Records;
            rs.CurrentExtractStreak = r.Survived ? rs.CurrentExtractStreak + 1 : 0;
            var candidates = new (string Id, double Value)[]
            {
                ("longestKill", Math.Max(r.LongestKill, r.KillDistances.DefaultIfEmpty(0).Max())),
                ("mostKillsRaid", r.ScavKills + r.PmcKills + r.BossKills + r.RaiderKills + r.RogueKills),
                ("mostHeadshotsRaid", r.Headshots),
                ("mostPmcKillsRaid", r.PmcKills),
                ("bestExtractValue", r.Survived ? r.LootValue : 0),
                ("longestExtractStreak", rs.CurrentExtractStreak),
            };
            var beaten = new List<Record>();
            string now = DateTime.UtcNow.ToString("o");
            foreach (var (id, value) in candidates)
            {
                var rec = FindRecord(rs, id);
                if (value <= rec.Value) continue;
                rec.Previous = rec.Value;
                rec.Value = value;
                rec.Location = r.Location ?? "";
                rec.DateUtc = now;
                rec.Beats++;
                rec.GpEarned += rs.GpPerBeat;
                rs.TotalBeats++;
                rs.TotalGpEarned += rs.GpPerBeat;
                Earn(s, rs.GpPerBeat);
                beaten.Add(new Record
                {
                    Id = rec.Id, Value = rec.Value, Unit = rec.Unit, Previous = rec.Previous, Location = rec.Location,
                    DateUtc = rec.DateUtc, Beats = rec.Beats, GpEarned = rs.GpPerBeat,
                });
            }
            return beaten;
        }
    }
}
