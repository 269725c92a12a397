using System;

namespace WeekendDropsUI.Services
{
    /// <summary>
    /// The handful of challenge kinds whose progress bars take their own accent colour.
    /// Classified by how the type's id spells out, so the kind is the activity a player sees on
    /// the challenge. Ids outside these kinds are Other.
    /// </summary>
    public static class ChallengeKinds
    {
        /// <summary>Buckets an authored challenge type id by the activity it names.</summary>
        public static ChallengeKind Of(string type)
        {
            // Null or empty ids go to Other.
            if (string.IsNullOrEmpty(type)) return ChallengeKind.Other;
            // Kills and their headshot variants all carry "Kill" or "Headshot".
            if (Contains(type, "Kill") || Contains(type, "Headshot")) return ChallengeKind.Kill;
            // Extracts, raid-count runs, and survival checks all read as survival.
            if (Contains(type, "Extract") || Contains(type, "Survive") || Contains(type, "Raids")) return ChallengeKind.Survive;
            // Checked last, so an id naming both Extract and Loot is Survive.
            if (Contains(type, "Loot")) return ChallengeKind.Loot;
            return ChallengeKind.Other;
        }

        private static bool Contains(string s, string part)
            => s.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
