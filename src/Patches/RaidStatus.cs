namespace WeekendDropsUI.Patches
{
    /// <summary>
    /// Where the player is in the raid cycle, as the raid patches report it: loading into a raid,
    /// in its deploy countdown, or in the raid itself.
    /// </summary>
    public static class RaidStatus
    {
        public static bool IsInRaid { get; internal set; }
        public static bool IsLoadingIntoRaid { get; internal set; }
        public static bool IsDeployCountdown { get; internal set; }

        /// <summary>The raid is over: back to the menu state.</summary>
        public static void OnRaidEnded()
        {
            IsInRaid = false;
            IsLoadingIntoRaid = false;
            IsDeployCountdown = false;
        }
    }
}
