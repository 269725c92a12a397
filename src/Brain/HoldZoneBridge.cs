using System.Collections.Generic;
using BigBrain;
using EFT;
using UnityEngine;
using WeekendDropsUI.Services;

namespace WeekendDropsUI.Brain
{
    /// <summary>
    /// Binds the hold behaviour into the bots' brains through BigBrain and keeps each held bot's anchor.
    /// </summary>
    public static class HoldZoneBridge
    {
        // Golden angle: posts handed out one by one still spread evenly round the ring.
        private const float PostAngleStep = 2.399963f;
        // Close enough to a point to count as there.
        private const float ArriveDistance = 1.5f;

        private static readonly Dictionary<BotOwner, Vector3> _anchors = new Dictionary<BotOwner, Vector3>();
        private static Vector3? _crewSpawn;
        private static int _crewPosts;

        /// <summary>Adds the hold layer to every bot brain through BigBrain; throws when BigBrain is missing.</summary>
        public static void Register(int priority)
        {
            BrainManager.AddCustomLayer(typeof(HoldLayer), priority);
            Plugin.Log?.LogInfo($"[WeekendDrops] Hold-zone layer registered with BigBrain at priority {priority}");
        }

        /// <summary>Forgets every anchor and the crew's spawn, for a new raid.</summary>
        public static void ResetAnchors()
        {
            _anchors.Clear();
            _crewSpawn = null;
            _crewPosts = 0;
        }

        /// <summary>The mean position of the living crew; false when none of it is alive.</summary>
        public static bool TryGetCrewCentroid(out Vector3 centroid)
        {
            centroid = Vector3.zero;
            int living = 0;
            foreach (var bot in _anchors.Keys)
            {
                var player = bot != null ? bot.GetPlayer : null;
                if (player == null || !player.IsAlive || ContractHold.IsBoss(player.Role)) continue;
                centroid += player.Position;
                living++;
            }
            if (living == 0) return false;
            centroid /= living;
            return true;
        }

        // Where a held bot belongs, fixed the first time it is asked: a boss at its spawn; a crew member at a
        // hideout post when the contract has them, else at the next post on a ring round the crew's spawn.
        private static Vector3 AnchorOf(BotOwner bot, Vector3 spawn)
        {
            if (_anchors.TryGetValue(bot, out var anchor)) return anchor;
            if (ContractHold.IsBoss(bot.GetPlayer.Role)) anchor = spawn;
            else if (!RaidHideout.TryAssign(bot, out anchor))
            {
                // The crew spawns together; the first member's spawn stands for it.
                if (_crewSpawn == null) _crewSpawn = spawn;
                float angle = _crewPosts++ * PostAngleStep;
                anchor = _crewSpawn.Value + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * ContractHold.CrewSpreadRadius;
            }
            _anchors[bot] = anchor;
            return anchor;
        }

        private static float FlatDistance(Vector3 a, Vector3 b)
        {
            var d = a - b;
            d.y = 0f;
            return d.magnitude;
        }

        // The hold, one per bot brain. A held bot that strays beyond its leash is walked back to its anchor. The
        // crew is pinned to its post and idles within the patrol radius; a boss otherwise keeps its own behaviour.
        internal sealed class HoldLayer : CustomLayer
        {
            private readonly Vector3 _spawn;
            private bool _returning;
            private float _nextStroll;

            public HoldLayer(BotOwner botOwner, int priority) : base(botOwner, priority)
            {
                _spawn = botOwner.Position;
            }

            public override string Name => "Hold";

            public override bool IsActive()
            {
                var player = BotOwner.GetPlayer;
                if (player == null || !player.IsAlive || !ContractHold.Holds(player.Role)) return false;
                float away = FlatDistance(player.Position, AnchorOf(BotOwner, _spawn));
                if (!_returning && away > ContractHold.LeashFor(player.Role))
                {
                    _returning = true;
                    Plugin.Log?.LogInfo($"[WeekendDrops] Hold: {player.Nickname} strayed {away:F0} m from its anchor; walking it back");
                }
                return _returning || !ContractHold.IsBoss(player.Role);
            }

            public override void Update()
            {
                var player = BotOwner.GetPlayer;
                var anchor = AnchorOf(BotOwner, _spawn);
                if (_returning)
                {
                    // Home once within the crew's idle area of its post, or at the boss's spawn.
                    float home = ContractHold.IsBoss(player.Role) ? ArriveDistance : Mathf.Max(ArriveDistance, ContractHold.CrewPatrolRadius);
                    if (FlatDistance(player.Position, anchor) > home)
                    {
                        BotOwner.GoToPoint(anchor);
                        return;
                    }
                    _returning = false;
                    BotOwner.StopMove();
                    Plugin.Log?.LogInfo($"[WeekendDrops] Hold: {player.Nickname} is back at its anchor");
                    return;
                }
                // Crew idle: a short stroll to another spot within the patrol radius of its post, then a pause.
                if (BotOwner.IsMoving || Time.time < _nextStroll) return;
                _nextStroll = Time.time + Random.Range(3f, 8f);
                var offset = Random.insideUnitCircle * ContractHold.CrewPatrolRadius;
                BotOwner.GoToPoint(anchor + new Vector3(offset.x, 0f, offset.y));
            }
        }
    }
}
