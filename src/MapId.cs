using System;

namespace WeekendDropsUI
{
    /// <summary>
    /// Canonical map ids. The wire uses several spellings for the same map
    /// ("bigmap"/"Customs", "rezervbase"/"reserve"), so plain string equality
    /// would miss the overlap. Extend Canon rather than comparing at call sites.
    /// </summary>
    public static class MapId
    {
        public static string Canon(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            // Matching ignores case and surrounding spaces, so " BigMap " canonises to "customs".
            switch (s.Trim().ToLowerInvariant())
            {
                case "bigmap": case "customs": return "customs";
                case "reserve": case "rezervbase": return "reserve";
                case "factory": case "factory4_day": case "factory4_night": return "factory";
                case "streets": case "tarkovstreets": return "streets";
                case "sandbox": case "groundzero": case "sandbox_high": case "ground zero": return "groundzero";
                case "laboratory": case "labs": return "labs";
                case "woods": return "woods";
                case "shoreline": return "shoreline";
                case "lighthouse": return "lighthouse";
                case "interchange": return "interchange";
                // Unknown names still come back trimmed and lower case, so they compare
                // consistently.
                default: return s.Trim().ToLowerInvariant();
            }
        }

        public static bool Matches(string a, string b)
        {
            // Empty names never match, even each other.
            if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b)) return false;
            string ca = Canon(a), cb = Canon(b);
            if (ca == cb) return true;
            // Fallback: substring either direction, so a map id the game sends in a
            // new form still lines up instead of silently never counting.
            return ca.IndexOf(cb, StringComparison.OrdinalIgnoreCase) >= 0 || cb.IndexOf(ca, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
