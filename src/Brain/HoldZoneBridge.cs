using UnityEngine;

namespace WeekendDropsUI.Brain
{
    /// <summary>
    /// Binds the hold behaviour into the bots' brains through BigBrain and keeps each held bot's anchor.
    /// </summary>
    public static class HoldZoneBridge
    {
        public static void Register(int priority)
        {
        }

        public static void ResetAnchors()
        {
        }

        public static bool TryGetCrewCentroid(out Vector3 centroid)
        {
            centroid = Vector3.zero;
            return false;
        }
    }
}
