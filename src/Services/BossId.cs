using System;

namespace WeekendDropsUI.Services
{
    /// <summary>
    /// Boss role names. The game's spawn roles ("bossKilla", "bossKnight") and the names a
    /// challenge targets ("Killa", "knight") are different spellings of one boss.
    /// </summary>
    public static class BossId
    {
        public static string Canon(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            string c = s.Trim().ToLowerInvariant();
            // The "boss" prefix of the spawn role is not part of the name.
            if (c.StartsWith("boss") && c.Length > 4) c = c.Substring(4);
            return c;
        }

        public static bool Matches(string role, string target)
        {
            // Empty names never match, even each other.
            if (string.IsNullOrEmpty(role) || string.IsNullOrEmpty(target)) return false;
            return string.Equals(Canon(role), Canon(target), StringComparison.Ordinal);
        }
    }
}
