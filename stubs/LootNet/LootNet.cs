// Stand-in for the LootNET plug-in: it values what the player picks up in a raid (RaidTracker.DisplayValue)
// and shows a summary of the raid on its end screen (RaidTracker.GetSummaryLines, which other plug-ins may
// add lines to).
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using BepInEx;
using Comfort.Common;
using EFT;
using EFT.InventoryLogic;
using EFT.UI.SessionEnd;
using UnityEngine;

namespace LootNet
{
    [BepInPlugin("com.alrono.LootNet", "LootNET", "1.0.0")]
    public class LootNetPlugin : BaseUnityPlugin
    {
        private GameWorld _world;

        private void Update()
        {
            var world = Singleton<GameWorld>.Instance;
            if (world == null || world.MainPlayer == null) return;
            if (world != _world)
            {
                _world = world;
                Services.RaidTracker.Begin(world.LocationId);
            }
            Services.RaidTracker.Measure(world.MainPlayer.Loot);
        }

        private void OnGUI()
        {
            if (!Services.RaidTracker.HasRaid || FindObjectOfType<SessionResultExitStatus>() == null) return;
            var lines = Services.RaidTracker.GetSummaryLines();
            for (int i = 0; i < lines.Count; i++)
                GUI.Label(new Rect(20, 80 + i * 24, 700, 22), lines[i]);
        }

        private void OnDestroy() => Services.RaidTracker.Clear();
    }
}

namespace LootNet.Services
{
    /// <summary>The current (or last) raid's loot, valued in roubles.</summary>
    public static class RaidTracker
    {
        // What each template fetches, in roubles; anything else is worth nothing to LootNET.
        private static readonly Dictionary<string, double> Prices = new Dictionary<string, double>
        {
            ["a00000000000000000000002"] = 450000, // bitcoin
            ["a00000000000000000000003"] = 320000, // crystal skull
            ["a00000000000000000000004"] = 45000,  // golden neck chain
            ["a00000000000000000000005"] = 120000, // golden rooster
            ["a00000000000000000000008"] = 2000000, // red keycard
            ["a0000000000000000000000b"] = 180000, // intelligence folder
        };

        private static string _location = "";
        private static int _items;

        public static bool HasRaid { get; private set; }

        /// <summary>The raid's loot value so far.</summary>
        public static double DisplayValue { get; private set; }

        internal static void Begin(string location)
        {
            HasRaid = true;
            _location = location ?? "";
            _items = 0;
            DisplayValue = 0;
        }

        internal static void Measure(IEnumerable<Item> loot)
        {
            var items = loot.ToList();
            _items = items.Count;
            DisplayValue = items.Sum(i => (Prices.TryGetValue(i.StringTemplateId, out var p) ? p : 0) * i.StackObjectsCount);
        }

        internal static void Clear()
        {
            Begin("");
            HasRaid = false;
        }

        /// <summary>The raid summary, one line each.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<string> GetSummaryLines() => new List<string>
        {
            "LootNET raid summary: " + _location,
            "Items picked up: " + _items,
            "Loot value: " + DisplayValue.ToString("N0") + " RUB",
        };
    }
}
