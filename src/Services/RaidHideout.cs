using System.Collections.Generic;
using UnityEngine;

namespace WeekendDropsUI.Services
{
    /// <summary>
    /// Rally points for extra hideout defenders. Each defender bot takes its own point from
    /// the pool, so the reinforcements spread out instead of stacking on one spot.
    /// </summary>
    public static class RaidHideout
    {
        private static readonly List<Vector3> _posts = new List<Vector3>();
        private static readonly Dictionary<EFT.BotOwner, Vector3> _assigned = new Dictionary<EFT.BotOwner, Vector3>();
        private static int _next;

        /// <summary>A rally pool is installed.</summary>
        public static bool Active { get; private set; }

        /// <summary>Install one map's rally pool. Empty means the map had no usable spawn data.</summary>
        public static void Set(IEnumerable<Vector3> posts)
        {
            _posts.Clear();
            // A new pool drops the old assignments, so no bot keeps a point from the previous
            // pool.
            _assigned.Clear();
            _next = 0;
            if (posts != null) _posts.AddRange(posts);
            Active = _posts.Count > 0;
        }

        /// <summary>Forget the pool and every assignment.</summary>
        public static void Clear()
        {
            _posts.Clear();
            _assigned.Clear();
            _next = 0;
            Active = false;
        }

        /// <summary>This bot's rally point, stable once assigned. False when there is nothing to point at.</summary>
        public static bool TryAssign(EFT.BotOwner bot, out Vector3 post)
        {
            post = Vector3.zero;
            // Active implies at least one point, so the modulo below never divides by zero.
            if (!Active || bot == null) return false;
            // A repeat call returns the stored point and does not advance the counter.
            if (_assigned.TryGetValue(bot, out post)) return true;
            // The counter only grows until Set or Clear, so no index is handed out twice.
            int n = _next++;
            if (n < _posts.Count)
            {
                post = _posts[n];
            }
            else
            {
                // more bots than points: sprinkle extras round the existing points
                Vector3 home = _posts[n % _posts.Count];
                float angle = n * 2.399963f; // golden angle
                post = new Vector3(home.x + Mathf.Cos(angle) * 6f, home.y, home.z + Mathf.Sin(angle) * 6f);
            }
            _assigned[bot] = post;
            return true;
        }
    }
}
