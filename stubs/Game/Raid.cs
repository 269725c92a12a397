// Stand-in for the game's raid (Assembly-CSharp): the application that starts a raid, the raid's game with
// its loading, deploy countdown, start and end, the game world with its players and bots (brains that walk
// them, and the bots the backend adds to a map), damage, the map (box colliders and walkable ground) and its airdrops.
// Every method a plug-in may hook is a plain method that this flow calls at its moment.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Comfort.Common;
using EFT.UI.SessionEnd;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace EFT
{
    public enum EPlayerSide { Usec, Bear, Savage }
    public enum ExitStatus { Survived, Killed, Left, Runner, MissingInAction }
    public enum EBodyPart { Head, Chest, Stomach, LeftArm, RightArm, LeftLeg, RightLeg, Common }
    public enum EDamageType { Bullet, Melee, GrenadeFragment, Explosion, Fall }

    public class Player : MonoBehaviour
    {
        public string ProfileId { get; set; } = Guid.NewGuid().ToString("N");
        public string Nickname { get; set; } = "";
        public EPlayerSide Side { get; set; }
        /// <summary>The spawn role of a bot ("assault", "pmcBot", "bossKilla" ...); empty for a human.</summary>
        public string Role { get; set; } = "";
        public bool IsYourPlayer { get; set; }
        public float Health { get; set; } = 100f;
        public bool IsAlive => Health > 0f;
        public Vector3 Position { get => transform.position; set => transform.position = value; }
        public BotOwner AIData { get; internal set; }
        /// <summary>What the player picked up in this raid.</summary>
        public List<InventoryLogic.Item> Loot { get; } = new List<InventoryLogic.Item>();

        /// <summary>A hit lands on a body part; the player dies when health runs out.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ApplyDamageInfo(DamageInfo damageInfo, EBodyPart bodyPartType)
        {
            if (!IsAlive) return;
            Health = Mathf.Max(0f, Health - damageInfo.Damage);
            if (!IsAlive) Singleton<GameWorld>.Instance?.OnPlayerDied(this, damageInfo);
        }
    }

    public struct DamageInfo
    {
        public Player Player;
        public EDamageType DamageType;
        public float Damage;
        public Vector3 HitPoint;
        public InventoryLogic.Weapon Weapon;
    }

    /// <summary>One behaviour of a bot's brain, with the priority the brain asks it in.</summary>
    public abstract class BotLayer
    {
        protected BotLayer(BotOwner owner, int priority) { Owner = owner; Priority = priority; }

        public BotOwner Owner { get; }
        public int Priority { get; }
        public abstract string Name { get; }

        /// <summary>Whether the layer wants control at this brain update.</summary>
        public abstract bool ShallUseNow();

        /// <summary>Acts for the bot while the layer has control.</summary>
        public abstract void Update();
    }

    /// <summary>The game's idle behaviour: the bot roams, walking to a point some way off, pausing, and on again.</summary>
    public class PatrolLayer : BotLayer
    {
        public const int PatrolPriority = 20;
        private float _nextWalk = -1f;

        public PatrolLayer(BotOwner owner) : base(owner, PatrolPriority) { }

        public override string Name => "Patrol";

        public override bool ShallUseNow() => true;

        public override void Update()
        {
            if (Owner.IsMoving) return;
            if (_nextWalk < 0f) { _nextWalk = Time.time + UnityEngine.Random.Range(2f, 6f); return; }
            if (Time.time < _nextWalk) return;
            _nextWalk = -1f;
            float angle = UnityEngine.Random.Range(0f, 2f * Mathf.PI), meters = UnityEngine.Random.Range(10f, 40f);
            Owner.GoToPoint(Owner.Position + new Vector3(Mathf.Cos(angle) * meters, 0f, Mathf.Sin(angle) * meters));
        }
    }

    public class StandartBotBrain
    {
        public BotOwner Owner { get; }
        public bool Active { get; private set; }
        /// <summary>The brain's behaviours; other code may add its own before or as the brain activates.</summary>
        public List<BotLayer> Layers { get; } = new List<BotLayer>();
        /// <summary>The layer that had control at the last update.</summary>
        public BotLayer Current { get; private set; }

        public StandartBotBrain(BotOwner owner) { Owner = owner; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Activate()
        {
            Layers.Add(new PatrolLayer(Owner));
            Active = true;
        }

        /// <summary>One brain update: the layers are asked by priority, and the first that wants control acts.</summary>
        public void Update()
        {
            if (!Active) return;
            Current = Layers.OrderByDescending(l => l.Priority).FirstOrDefault(l => l.ShallUseNow());
            Current?.Update();
        }
    }

    public class BotOwner : MonoBehaviour
    {
        public const float MoveSpeed = 4f;

        public Player GetPlayer { get; internal set; }
        public StandartBotBrain Brain { get; private set; }
        public Vector3 Position => GetPlayer.Position;
        /// <summary>The role its spawn wave asked for; the profile the backend made may carry another (the
        /// backend turns a share of some roles into PMCs).</summary>
        public string WaveRole { get; internal set; } = "";
        /// <summary>Where the bot is walking to; null while it stands.</summary>
        public Vector3? Destination { get; private set; }
        public bool IsMoving => Destination.HasValue;

        /// <summary>The bot wakes up once spawned: its brain starts.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Activate()
        {
            Brain = new StandartBotBrain(this);
            Brain.Activate();
        }

        public void GoToPoint(Vector3 point) => Destination = point;

        public void StopMove() => Destination = null;

        // Each frame a living bot's brain decides, then the bot walks on towards its point.
        private void Update()
        {
            if (GetPlayer == null || !GetPlayer.IsAlive) return;
            Brain?.Update();
            if (!(Destination is Vector3 to)) return;
            var way = to - Position;
            float left = way.magnitude, step = MoveSpeed * Time.deltaTime;
            if (left <= step) { GetPlayer.Position = to; Destination = null; }
            else GetPlayer.Position = Position + way / left * step;
        }
    }

    public class GameWorld : MonoBehaviour
    {
        public string LocationId { get; internal set; } = "";
        public Player MainPlayer { get; internal set; }
        public List<Player> AllAlivePlayers { get; } = new List<Player>();

        public event Action<Player, DamageInfo> PlayerDied;

        internal void OnPlayerDied(Player victim, DamageInfo info)
        {
            AllAlivePlayers.Remove(victim);
            PlayerDied?.Invoke(victim, info);
        }

        /// <summary>Spawns a bot of the given role and side at a point; it activates at once. waveRole is the
        /// role its wave asked for, when the backend made it as another.</summary>
        public BotOwner SpawnBot(string role, EPlayerSide side, Vector3 at, string waveRole = null)
        {
            var go = new GameObject("Bot " + role);
            var player = go.AddComponent<Player>();
            player.Role = role;
            player.Side = side;
            player.Nickname = role + " " + (AllAlivePlayers.Count + 1);
            player.Position = at;
            var owner = go.AddComponent<BotOwner>();
            owner.GetPlayer = player;
            owner.WaveRole = waveRole ?? role;
            player.AIData = owner;
            AllAlivePlayers.Add(player);
            owner.Activate();
            return owner;
        }

        /// <summary>Where the map's own airdrops come down; one is on the building's roof.</summary>
        public static readonly Vector3[] AirdropPoints = { new Vector3(0f, 0f, 100f), new Vector3(-40f, 0f, 40f), new Vector3(150f, 0f, -60f) };

        /// <summary>Starts an airdrop: a crate falls towards the point (or a point the game picks).</summary>
        public void InitAirdrop(string lootTemplateId = null, bool takeNearbyPoint = false, Vector3 position = default)
        {
            var go = new GameObject("Airdrop");
            go.transform.SetParent(transform, false);
            var box = go.AddComponent<Airdrop.AirdropBox>();
            box.Drop(position, takeNearbyPoint);
        }

        // The map, the same on every location: flat ground (top at 0) that is walkable, and a building over
        // x -50..-30, z 30..50 with four 6 m walls and a roof on them; its floor is walkable, its roof is not.
        internal void BuildMap()
        {
            UnityEngine.AI.NavMesh.ClearWalkableSurfaces();
            UnityEngine.AI.NavMesh.AddWalkableSurface(new Rect(-500f, -500f, 1000f, 1000f), 0f);
            AddBox("Ground", LayersMaskController.TerrainLayer, new Vector3(0f, -5f, 0f), new Vector3(1000f, 10f, 1000f));
            AddBox("Wall N", LayersMaskController.HighPolyLayer, new Vector3(-40f, 3f, 49.75f), new Vector3(20f, 6f, 0.5f));
            AddBox("Wall S", LayersMaskController.HighPolyLayer, new Vector3(-40f, 3f, 30.25f), new Vector3(20f, 6f, 0.5f));
            AddBox("Wall E", LayersMaskController.HighPolyLayer, new Vector3(-30.25f, 3f, 40f), new Vector3(0.5f, 6f, 19f));
            AddBox("Wall W", LayersMaskController.HighPolyLayer, new Vector3(-49.75f, 3f, 40f), new Vector3(0.5f, 6f, 19f));
            AddBox("Roof", LayersMaskController.HighPolyLayer, new Vector3(-40f, 6.25f, 40f), new Vector3(20f, 0.5f, 20f));
        }

        private void AddBox(string name, int layer, Vector3 center, Vector3 size)
        {
            var go = new GameObject(name) { layer = layer };
            go.transform.SetParent(transform, false);
            go.transform.position = center;
            go.AddComponent<BoxCollider>().size = size;
        }
    }

    /// <summary>The game's application: it takes the player from the menu into a raid.</summary>
    public class MainApplication
    {
        public static MainApplication Instance { get; } = new MainApplication();

        /// <summary>Begins loading into a raid on a map; the raid's game takes it from here.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InternalStartGame(string location, bool isScav, bool coop)
        {
            var go = new GameObject("LocalGame");
            var game = go.AddComponent<LocalGame>();
            game.Begin(location, isScav, coop);
        }
    }

    /// <summary>One raid: loading, the deploy countdown, the raid itself and its end.</summary>
    public class LocalGame : MonoBehaviour
    {
        public const float LoadingSeconds = 6f;
        public const float CountdownSeconds = 3f;
        public const float WaveDelaySeconds = 2f;

        private Task<List<RaidBots.Bot>> _waves;
        private bool _wavesSpawned;
        private float _phaseStart;
        private float _raidStart;
        private bool _coop;

        public enum Phase { Loading, Countdown, Running, Ended }

        public static LocalGame Current { get; private set; }
        public Phase State { get; private set; }
        public string Location { get; private set; }
        public bool IsScav { get; private set; }
        public GameWorld World { get; private set; }
        /// <summary>The bots the raid's own waves brought in.</summary>
        public List<BotOwner> Bots { get; } = new List<BotOwner>();

        internal void Begin(string location, bool isScav, bool coop)
        {
            Current = this;
            Location = location;
            IsScav = isScav;
            _coop = coop;
            State = Phase.Loading;
            _phaseStart = Time.time;
            _waves = RaidBots.FetchAsync(location);
        }

        /// <summary>The co-op loading stage: waiting for the other players.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void method_37() { }

        /// <summary>Each frame of the deploy countdown, with the seconds left (0 when it ends).</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateDeployCountdown(float secondsLeft) { }

        /// <summary>The raid has started: the player is in the world.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnGameStarted() { }

        /// <summary>Ends the raid with how the player left it and the time spent in it.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Stop(ExitStatus exitStatus, float playTime)
        {
            State = Phase.Ended;
            SessionResultExitStatus.LastStatus = exitStatus;
        }

        public float SecondsInRaid => State == Phase.Running ? Time.time - _raidStart : 0f;

        private void Update()
        {
            float t = Time.time - _phaseStart;
            switch (State)
            {
                case Phase.Loading:
                    if (_coop && t >= LoadingSeconds / 2f && !_coopStaged) { _coopStaged = true; method_37(); }
                    if (t < LoadingSeconds) return;
                    State = Phase.Countdown;
                    _phaseStart = Time.time;
                    CreateWorld();
                    UpdateDeployCountdown(CountdownSeconds);
                    break;
                case Phase.Countdown:
                    UpdateDeployCountdown(Mathf.Max(0f, CountdownSeconds - t));
                    if (t < CountdownSeconds) return;
                    State = Phase.Running;
                    _raidStart = Time.time;
                    OnGameStarted();
                    break;
                case Phase.Running:
                    // The backend's bots for this map come in a moment after the start, once its answer is in.
                    if (!_wavesSpawned && Time.time - _raidStart >= WaveDelaySeconds && _waves.IsCompleted) SpawnWaves();
                    break;
            }
        }

        private void SpawnWaves()
        {
            _wavesSpawned = true;
            foreach (var b in _waves.Result)
            {
                var role = string.IsNullOrEmpty(b.ProfileRole) ? b.Role : b.ProfileRole;
                var bot = World.SpawnBot(role, GameDriver.SideOf(role), new Vector3(b.X, b.Y, b.Z), b.Role);
                Bots.Add(bot);
                Debug.Log($"[game] {b.Role} spawned as {bot.GetPlayer.Nickname} at {bot.Position}");
            }
        }

        private bool _coopStaged;

        private void CreateWorld()
        {
            var go = new GameObject("GameWorld");
            World = go.AddComponent<GameWorld>();
            World.LocationId = Location;
            World.BuildMap();
            Singleton<GameWorld>.Instance = World;
            var me = go.AddComponent<Player>();
            me.IsYourPlayer = true;
            me.Nickname = "You";
            me.Side = IsScav ? EPlayerSide.Savage : EPlayerSide.Usec;
            World.MainPlayer = me;
            World.AllAlivePlayers.Add(me);
        }

        /// <summary>Leaves the raid: the end screen shows and the world goes away.</summary>
        public void Leave(ExitStatus status)
        {
            if (State != Phase.Running) return;
            Stop(status, SecondsInRaid);
            Singleton<GameWorld>.Instance = null;
            if (World != null) Destroy(World.gameObject);
            foreach (var bot in FindObjectsOfType<BotOwner>()) Destroy(bot.gameObject);
            Current = null;
            Destroy(gameObject);
        }
    }
}

namespace EFT
{
    /// <summary>The game's backend request for the bots a raid's map gets from the server: each with the role its
    /// wave asked for, the role of the profile the server made, and where it spawns.</summary>
    public static class RaidBots
    {
        private static readonly HttpClient Http = new HttpClient();

        public class Bot
        {
            public string Role;
            public string ProfileRole;
            public float X, Y, Z;
        }

        public static async Task<List<Bot>> FetchAsync(string location)
        {
            try
            {
                var url = (Environment.GetEnvironmentVariable("SPT_BACKEND_URL") ?? "http://127.0.0.1:6969").TrimEnd('/') + "/client/raid/contractbots";
                var body = new StringContent(JsonConvert.SerializeObject(new { location }), Encoding.UTF8, "application/json");
                var reply = await Http.PostAsync(url, body);
                var bytes = await reply.Content.ReadAsByteArrayAsync();
                // The answer is zlib: a two-byte header, then deflate.
                using var inflate = new StreamReader(new DeflateStream(new MemoryStream(bytes, 2, bytes.Length - 2), CompressionMode.Decompress));
                return JObject.Parse(inflate.ReadToEnd())["data"]?["bots"]?.ToObject<List<Bot>>() ?? new List<Bot>();
            }
            catch (Exception ex)
            {
                Debug.LogWarning("[game] No raid bots from the backend: " + ex.Message);
                return new List<Bot>();
            }
        }
    }
}

namespace EFT.Airdrop
{
    /// <summary>A supply crate: it picks its landing point, falls and comes to rest on what is below it. Its
    /// position is the middle of its base; its box collider stands on that.</summary>
    public class AirdropBox : MonoBehaviour
    {
        public const float StartHeight = 200f;
        public const float FallSpeed = 25f;
        public static readonly Vector3 Size = new Vector3(1.8f, 1.5f, 1.8f);

        private BoxCollider _box;

        public Vector3 Target { get; private set; }
        public bool Landed { get; private set; }
        public float RestHeight { get; private set; }

        internal void Drop(Vector3 requested, bool takeNearbyPoint)
        {
            gameObject.layer = LayersMaskController.HighPolyLayer;
            _box = gameObject.AddComponent<BoxCollider>();
            _box.center = new Vector3(0f, Size.y / 2f, 0f);
            _box.size = Size;
            Target = ChooseDropPoint(requested, takeNearbyPoint);
            transform.position = new Vector3(Target.x, Target.y + StartHeight, Target.z);
            RestHeight = SurfaceBelow();
            Debug.Log($"[game] Airdrop coming down at {Target}");
        }

        /// <summary>Where the crate will come down: the asked point, or the map's drop point nearest it when the
        /// game may take a nearby one; one of the map's drop points when none was asked.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Vector3 ChooseDropPoint(Vector3 requested, bool takeNearbyPoint)
        {
            var points = GameWorld.AirdropPoints;
            if (requested == default) return points[UnityEngine.Random.Range(0, points.Length)];
            return takeNearbyPoint ? points.OrderBy(p => Vector3.Distance(p, requested)).First() : requested;
        }

        /// <summary>The crate has come to rest.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnLanded() => Landed = true;

        private void Update()
        {
            if (Landed) return;
            var p = transform.position;
            p.y = Mathf.Max(RestHeight, p.y - FallSpeed * Time.deltaTime);
            transform.position = p;
            if (p.y > RestHeight) return;
            OnLanded();
            Debug.Log($"[game] Airdrop at rest at {transform.position}");
        }

        // The highest surface under the crate's centre or any corner of its footprint, so an edge under one
        // corner holds it up though its centre is over lower ground; the ground at height 0 when nothing is below.
        private float SurfaceBelow()
        {
            float rest = float.MinValue;
            foreach (var (dx, dz) in new[] { (0f, 0f), (-1f, -1f), (-1f, 1f), (1f, -1f), (1f, 1f) })
            {
                var from = transform.position + new Vector3(dx * Size.x / 2f, 0f, dz * Size.z / 2f);
                foreach (var hit in Physics.RaycastAll(from, Vector3.down, 1000f, LayersMaskController.HighPolyWithTerrainMask))
                    if (hit.collider != _box) rest = Mathf.Max(rest, hit.point.y);
            }
            return rest == float.MinValue ? 0f : rest;
        }
    }
}
