namespace WeekendDropsUI.Integration
{
    /// <summary>
    /// GP put on today's challenge bounty during the current raid.
    /// </summary>
    public static class RaidGpLedger
    {
        /// <summary>The bounty GP earned this raid.</summary>
        public static int ChallengeGpThisRaid = 0;

        /// <summary>
        /// Nothing in this class resets the tally on its own, so callers must invoke this between
        /// raids.
        /// </summary>
        public static void Reset()
        {
            ChallengeGpThisRaid = 0;
        }
    }
}
