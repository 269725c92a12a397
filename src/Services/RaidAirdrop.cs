namespace WeekendDropsUI.Services
{
    /// <summary>
    /// The active map drop's location, and the map it was set for.
    /// </summary>
    public static class RaidAirdrop
    {
        public static bool Active;
        public static string Map = "";
        public static float X, Y, Z;

        public static bool AwaitingLanding; // contract accepted on this map
        public static bool JustLanded;
        public static string PendingName = "";

        /// <summary>
        /// Sets only the position. The landing-watch fields are left alone, so a watch begun
        /// earlier survives a new position.
        /// </summary>
        public static void Set(string map, float x, float y, float z)
        {
            // A null map is stored as empty, so MapMatches never passes null from here.
            Map = map ?? "";
            X = x;
            Y = y;
            Z = z;
            Active = true;
        }

        /// <summary>Contract accepted on this map: watch for the crate to land.</summary>
        public static void BeginLandingWatch(string contractName)
        {
            AwaitingLanding = true;
            JustLanded = false;
            PendingName = contractName ?? "";
        }

        /// <summary>
        /// Resets the position and the landing watch together. Active stays false until the next
        /// Set.
        /// </summary>
        public static void Clear()
        {
            Active = false;
            Map = "";
            X = 0f;
            Y = 0f;
            Z = 0f;
            AwaitingLanding = false;
            JustLanded = false;
            PendingName = "";
        }

        /// <summary>Matches the given map name against the stored map id.</summary>
        public static bool MapMatches(string current) => MapId.Matches(Map, current);
    }
}
