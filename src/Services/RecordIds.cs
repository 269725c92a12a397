namespace WeekendDropsUI.Services
{
    /// <summary>
    /// Ids, labels, glyphs and value formatting for the records list, kept in one place so
    /// every screen agrees on the names.
    /// </summary>
    public static class RecordIds
    {
        public const string LongestKill = "longestKill";
        public const string MostKillsRaid = "mostKillsRaid";
        public const string MostHeadshotsRaid = "mostHeadshotsRaid";
        public const string MostPmcKillsRaid = "mostPmcKillsRaid";
        public const string BestExtractValue = "bestExtractValue";
        public const string LongestExtractStreak = "longestExtractStreak";

        /// <summary>The localized label for a record id.</summary>
        public static string Label(string id)
        {
            // Any id builds a key, including ids not listed above.
            return Loc.T("ui.record." + id);
        }

        /// <summary>The glyph the records page sets this record with.</summary>
        public static string Glyph(string id)
        {
            switch (id)
            {
                case LongestKill: return "◎";
                case MostKillsRaid: return "●";
                case MostHeadshotsRaid: return "◈";
                case MostPmcKillsRaid: return "▲";
                case BestExtractValue: return "◆";
                case LongestExtractStreak: return "▣";
                // Unlisted ids still get a glyph, so a new record type renders.
                default: return "★";
            }
        }

        /// <summary>The value shown on a records row, by the unit the server sent.</summary>
        public static string Format(string unit, double value)
        {
            // Zero and negative values show a dash rather than a number.
            if (value <= 0) return "-";
            switch (unit)
            {
                // N0 groups digits by the current culture and drops decimals.
                case "Meters": return value.ToString("N0") + " m";
                case "Roubles": return FormatRoubles(value);
                case "Streak": return Loc.T("ui.record.streakValue", value.ToString("N0"));
                default: return value.ToString("N0");
            }
        }

        private static string FormatRoubles(double v)
        {
            // Examples: 1,500,000 gives "1.5M ₽", 2,345 gives "2.3k ₽" and 999 gives "999 ₽".
            if (v >= 1000000) return (v / 1000000).ToString("0.##") + "M ₽";
            if (v >= 1000) return (v / 1000).ToString("0.#") + "k ₽";
            return v.ToString("N0") + " ₽";
        }
    }
}
