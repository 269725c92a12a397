using System;
using UnityEngine;

namespace WeekendDropsUI.Services
{
    /// <summary>
    /// Hook for another plugin that delivers the Supply Run drop itself (a co-op host, say). It
    /// gets the drop point and map and returns true when it took the drop; unset, the drop is
    /// summoned locally.
    /// </summary>
    public static class AirdropRelay
    {
        public static Func<Vector3, string, bool> Relay;
    }
}
