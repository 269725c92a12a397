using System.Collections.Generic;
using System.Text;
using UnityEngine;
using WeekendDropsUI.Models;
using WeekendDropsUI.UI;

namespace WeekendDropsUI.Services
{
    /// <summary>
    /// When a traitor contract says "last spotted near X", this caches the clue from the hub and fires it as a single
    /// delayed toast chat-style ("SpeakerName: ...") once the raid's pipeline is up. Only ever shown when the active raid
    /// is on the contract's map, so a tip for Woods can't leak onto a Customs run; intel on another map simply waits in the cache.
    /// </summary>
    public static class ContractIntel
    {
        private const float DelaySeconds = 2.5f;

        private static bool _active;
        private static bool _shown;
        private static string _map = "";
        private static string _speaker = "";
        private static string _line = "";
        private static float _armedAt;

        // Zone id -> the name you actually use in game. Keys are the contract's zones[0] verbatim, including EFT's own typos.
        private static readonly Dictionary<string, string> FriendlyZones =
            new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase)
            {
                ["ZoneSanatorium1"]    = "the Health Resort",
                ["ZoneSanatorium2"]    = "the Health Resort",
                ["ZoneMeteoStation"]   = "the Weather Station",
                ["ZoneStartVillage"]   = "the Village",
                ["ZoneForestSpawn"]    = "the Forest",
                ["ZonePort"]           = "the Pier",
                ["ZoneGreenHouses"]    = "the Greenhouses",
                ["ZoneSmuglers"]       = "Smugglers' Boat",
                ["ZoneIsland"]         = "the Island",
                ["ZonePowerStation"]   = "the Power Station",
                ["ZoneOldAZS"]         = "the Old Gas Station",
                ["ZoneBlockPost"]      = "the Checkpoint",
                ["ZoneCrossRoad"]      = "Crossroads",
                ["ZoneSubStorage"]     = "Underground Storage",
                ["ZoneRailStrorage"]   = "the Railyard",
                ["ZoneBarrack"]        = "the Barracks",
                ["ZoneWoodCutter"]     = "the Sawmill",
                ["ZoneScavBase2"]      = "the Scav Camp",
                ["ZoneRedHouse"]       = "the Red Cabin",
            };

        /// <summary>Cache the intel for a contract. Nothing shows until a raid starts on the right map.
        /// A null contract clears the cache; zone-less contracts fall back to flavour or generic text.</summary>
        public static void Arm(ContractDto c)
        {
            if (c == null) { Clear(); return; }

            // Speaker falls back from the dialog speaker to the contract name, then to a localized
            // generic label.
            _speaker = !string.IsNullOrEmpty(c.DialogSpeaker) ? c.DialogSpeaker
                     : !string.IsNullOrEmpty(c.Name)          ? c.Name
                     : Loc.T("ui.notif.incomingIntel");

            string zone = PrettyZone(c.Zone);
            if (!string.IsNullOrEmpty(zone))
                _line = Loc.T("ui.intel.spottedNear", new object[] { zone });
            else if (!string.IsNullOrEmpty(c.Flavor))
                _line = c.Flavor.Replace("{map}", Loc.T("ui.intel.thisMap"));
            else
                _line = Loc.T("ui.intel.fallback");

            // A null map becomes "" so the later map comparison never receives null.
            _map = c.Map ?? "";
            // Unscaled time, so the delay still runs while the game's time scale is paused or
            // slowed.
            _armedAt = Time.unscaledTime;
            // Re-arming resets the shown flag, so a new contract gets its own single toast.
            _shown = false;
            _active = true;
        }

        /// <summary>Drop the cached intel (contract completed, abandoned, or no hint to show for it).</summary>
        public static void Clear()
        {
            _active = _shown = false;
            _map = _speaker = _line = "";
        }

        /// <summary>
        /// Zone id -> display name as you say it in game. Falls back to spacing out the raw id when unmapped.
        /// </summary>
        internal static string PrettyZone(string z)
        {
            if (string.IsNullOrWhiteSpace(z)) return "";
            // Only the first zone of a comma-separated list is used, e.g. "ZonePort,ZoneIsland"
            // becomes "ZonePort".
            string raw = z.Split(',')[0].Trim();
            // A localized override takes priority; the English name in the table is the fallback.
            if (FriendlyZones.TryGetValue(raw, out string nice)) return Loc.Or("ui.zone." + raw, nice);

            // Fallback: split CamelCase into words, drop bot-prefix noise (BotZone/Zone) and EFT's zone-name typos (Strorage->Storage).
            z = raw.Replace('_', ' ').Replace('-', ' ');
            z = z.Replace("Strorage", "Storage").Replace("Brige", "Bridge").Replace("Smuglers", "Smugglers");
            foreach (string p in new[] { "BotZone", "Zone", "Bot" })
                if (z.StartsWith(p, System.StringComparison.OrdinalIgnoreCase) && z.Length > p.Length) { z = z.Substring(p.Length); break; }

            var sb = new StringBuilder(z.Length + 6);
            for (int i = 0; i < z.Length; i++)
            {
                char c = z[i];
                // A space goes before a capital that follows a lowercase letter or starts a new
                // word after an acronym, e.g. "OldAZS" becomes "Old AZS" and "AZSOld" becomes "AZS
                // Old".
                if (i > 0 && char.IsUpper(c) &&
                    (char.IsLower(z[i - 1]) || (i + 1 < z.Length && char.IsLower(z[i + 1]))))
                    sb.Append(' ');
                sb.Append(c);
            }
            string s = sb.ToString().Trim();
            while (s.Contains("  ")) s = s.Replace("  ", " ");

            // Expand the "Vill" abbreviation.
            string[] parts = s.Split(' ');
            for (int i = 0; i < parts.Length; i++)
                if (string.Equals(parts[i], "Vill", System.StringComparison.OrdinalIgnoreCase)) parts[i] = "Village";
            s = string.Join(" ", parts);

            // Trim a trailing "... Storage 001" so the toast reads "spotted near Underground Storage", not "Underground Storage 001".
            if (s.Length > 2)
            {
                int end = s.Length;
                while (end > 0 && char.IsDigit(s[end - 1])) end--;
                if (end < s.Length && end > 0 && s[end - 1] == ' ') s = s.Substring(0, end).TrimEnd();
            }
            return s;
        }

        /// <summary>
        /// Polled while the raid loads: shows the cached intel once, a short delay after arming,
        /// when the raid is on the contract's map.
        /// </summary>
        public static void TryFire(NotificationOverlay notifs, string currentLocation)
        {
            if (!_active || _shown || notifs == null) return;
            // An empty location means the raid is still loading; the wait does not use up the
            // single attempt.
            if (string.IsNullOrEmpty(currentLocation)) return;   // wait for the raid pipeline
            if (Time.unscaledTime - _armedAt < DelaySeconds) return;

            // Marked shown before the map check, so a mismatch also ends the attempt and TryFire
            // never retries this arming.
            _shown = true;   // one attempt
            bool match = MapId.Matches(_map, currentLocation);
            Plugin.Log?.LogInfo(
                $"[WeekendDrops] Contract intel: map='{_map}' raid='{currentLocation}' match={match} line='{_line}'");
            if (match)
                notifs.PushContractIntel(_speaker, _line);
        }

        /// <summary>
        /// Show the cached intel again. Gated on the active map so a tip
        /// for a map you're not on never pops.
        /// </summary>
        public static void Replay(NotificationOverlay notifs, string currentLocation)
        {
            // Replay ignores the shown flag, so it can repeat the toast, but only while the intel
            // is armed and on the right map.
            if (!_active || notifs == null || string.IsNullOrEmpty(currentLocation)) return;
            if (!MapId.Matches(_map, currentLocation)) return;
            notifs.PushContractIntel(_speaker, _line);
        }
    }
}
