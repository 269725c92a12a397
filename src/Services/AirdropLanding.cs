using UnityEngine;
using UnityEngine.AI;
using EFT;
using System.Linq;

namespace WeekendDropsUI.Services
{
    /// <summary>
    /// Keeps a contract airdrop off a roof.
    ///
    /// A drop target is reachable when the lowest surface under it snaps to the navmesh and no
    /// other surface hangs over that ground (between <see cref="Headroom"/> and
    /// <see cref="RoofCeiling"/> above it). If the target itself fails, rings of spokes around
    /// it are tried, starting from a random angle. The height of the target is kept; only its
    /// horizontal position moves.
    ///
    /// A verdict that finds no spot is <see cref="Result.NoSpot"/>, and the caller leaves the
    /// vanilla drop alone.
    /// </summary>
    public static class AirdropLanding
    {
        public enum Result
        {
            Disabled,
            Clear,
            Moved,
            NoSpot,
        }

        public static bool Enabled = true;

        private const float ProbeUp = 300f;       // the probe starts this far above the target
        /// <summary>
        /// Snap radius for NavMesh.SamplePosition, measured from the lowest hit.
        /// </summary>
        private const float NavSnap = 6f;
        private const float Headroom = 2f;        // a surface this far over the ground is a roof
        private const float RoofCeiling = 200f;

        /// <summary>
        /// Rings and Spokes are indexed together and must stay the same length; 74 spots out to 115
        /// are tried.
        /// </summary>
        private static readonly float[] Rings = { 12f, 24f, 40f, 60f, 85f, 115f };
        private static readonly int[] Spokes = { 8, 10, 12, 12, 16, 16 };

        public static Result TryFix(Vector3 target, out Vector3 landing)
        {
            landing = target;
            if (!Enabled) return Result.Disabled;

            int mask = LayersMaskController.HighPolyWithTerrainMask;
            if (IsReachable(target.x, target.z, target.y, mask, out var ground))
            {
                // Only x and z come from the navmesh, and the drop keeps its own height.
                landing = new Vector3(ground.x, target.y, ground.z);
                return Result.Clear;
            }

            // A random start angle, so repeated calls do not always favour the same side.
            float phase = UnityEngine.Random.value * Mathf.PI * 2f;
            for (int ring = 0; ring < Rings.Length; ring++)
            {
                for (int spoke = 0; spoke < Spokes[ring]; spoke++)
                {
                    float ang = phase + spoke * (Mathf.PI * 2f / Spokes[ring]);
                    float x = target.x + Mathf.Cos(ang) * Rings[ring];
                    float z = target.z + Mathf.Sin(ang) * Rings[ring];
                    if (IsReachable(x, z, target.y, mask, out var spot))
                    {
                        landing = new Vector3(spot.x, target.y, spot.z);
                        return Result.Moved;
                    }
                }
            }

            landing = target;
            return Result.NoSpot;
        }

        private static bool IsReachable(float x, float z, float refY, int mask, out Vector3 ground)
        {
            ground = Vector3.zero;
            // Starts 300 above the target and runs 900, reaching 600 below it.
            var hits = Physics.RaycastAll(new Vector3(x, refY + ProbeUp, z), Vector3.down, 900f, mask);
            if (hits.Length == 0) return false;

            // The lowest hit counts as ground. A hit 2 to 200 above the snapped point is a roof;
            // lower ledges and anything higher are tolerated.
            var lowest = hits.OrderBy(h => h.point.y).First().point;
            if (!NavMesh.SamplePosition(lowest, out var nav, NavSnap, -1)) return false;

            foreach (var hit in hits)
            {
                if (hit.point.y > nav.position.y + Headroom && hit.point.y < nav.position.y + RoofCeiling)
                    return false;
            }

            ground = nav.position;
            return true;
        }
    }
}
