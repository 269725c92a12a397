using System.Collections.Generic;

namespace WeekendDropsUI.Brain
{
    /// <summary>
    /// Which bots the active contract holds near their spawn, and how far each may stray.
    /// </summary>
    public static class ContractHold
    {
        public static float CrewLeashRadius = 35f;
        public static float BossLeashRadius = 80f;
        public static float CrewPatrolRadius = 10f;
        public static float CrewSpreadRadius = 30f;

        private static readonly HashSet<string> _roles = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);

        public static bool Active => _roles.Count > 0;

        public static void SetActive(List<string> roles)
        {
            _roles.Clear();
            if (roles != null) foreach (var r in roles) if (!string.IsNullOrEmpty(r)) _roles.Add(r);
        }

        public static void Clear()
        {
            _roles.Clear();
        }

        public static bool Holds(string role) => !string.IsNullOrEmpty(role) && _roles.Contains(role);

        /// <summary>Boss roles get the looser leash, so a bounty keeps its own behaviour.</summary>
        public static bool IsBoss(string role) => role != null && role.StartsWith("boss", System.StringComparison.OrdinalIgnoreCase);

        /// <summary>How far a held bot of the role may stray from its anchor before it is walked back.</summary>
        public static float LeashFor(string role) => IsBoss(role) ? BossLeashRadius : CrewLeashRadius;
    }
}
