using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Comfort.Common;
using EFT;

namespace WeekendDropsUI.Services
{
    /// <summary>
    /// Finds where a crate that came to rest hanging in the air should stand: the highest
    /// surface below it that is not one of the crate's own colliders, snapped to the navmesh
    /// where possible.
    /// </summary>
    public static class AirdropUnstick
    {
        /// <summary>How far above the surface below it the crate may rest before it counts as hanging.</summary>
        private const float MaxHang = 2.0f;
        private const float ProbeDown = 250f;
        private const float NavSnap = 5.0f;      // where it finally lands: back on walkable ground

        /// <summary>
        /// <paramref name="ownColliders"/> are the crate's own volumes and are ignored by the
        /// probe. Returns false when there is no surface below, or when the crate already rests
        /// within <see cref="MaxHang"/> of it.
        /// </summary>
        public static bool TryGround(Vector3 crate,
            System.Collections.Generic.IEnumerable<Collider> ownColliders, out Vector3 grounded)
        {
            grounded = crate;
            // A null list gives an empty set, and null entries are dropped.
            var own = ownColliders == null
                ? new System.Collections.Generic.HashSet<Collider>()
                : new System.Collections.Generic.HashSet<Collider>(
                    ownColliders.Where(c => c != null));
            // Starts 0.5 above the crate so a floor flush with its base is still hit; the ray
            // reaches about 249.5 below.
            var hits = Physics.RaycastAll(crate + Vector3.up * 0.5f, Vector3.down, ProbeDown,
                LayersMaskController.HighPolyWithTerrainMask);
            if (hits.Length == 0) return false;

            // The crate's own colliders are excluded, or the highest hit would be the crate
            // itself.
            var surface = hits.Where(h => !own.Contains(h.collider)).OrderByDescending(h => h.point.y).ToArray();
            if (surface.Length == 0) return false;

            var floor = surface[0].point;
            // E.g. 3 above the floor is moved, while 1.5 is left alone; a surface above the crate
            // gives a negative gap and is also left alone.
            if (crate.y - floor.y <= MaxHang) return false;

            // If no navmesh lies within 5, the raw floor point is used and it still returns true.
            grounded = NavMesh.SamplePosition(floor, out var snap, NavSnap, -1) ? snap.position : floor;
            return true;
        }
    }
}
