// Stand-in for the BigBrain plug-in (xyz.drakia.bigbrain): other plug-ins register bot-brain layers with a
// priority; every bot brain that activates afterwards gets one of each, asked by priority alongside the
// game's own layers at each brain update.
using System;
using System.Collections.Generic;
using BepInEx;
using EFT;
using HarmonyLib;

namespace BigBrain
{
    [BepInPlugin("xyz.drakia.bigbrain", "BigBrain", "1.0.0")]
    public class BigBrainPlugin : BaseUnityPlugin
    {
        private void Awake()
        {
            new Harmony("xyz.drakia.bigbrain").PatchAll(typeof(BigBrainPlugin).Assembly);
        }
    }

    /// <summary>A behaviour a plug-in adds to the bots' brains; one instance per bot.</summary>
    public abstract class CustomLayer
    {
        protected CustomLayer(BotOwner botOwner, int priority)
        {
            BotOwner = botOwner;
            Priority = priority;
        }

        public BotOwner BotOwner { get; }
        public int Priority { get; }
        public abstract string Name { get; }

        /// <summary>Whether the layer wants control at this brain update.</summary>
        public abstract bool IsActive();

        /// <summary>Acts for the bot while the layer has control.</summary>
        public abstract void Update();
    }

    public static class BrainManager
    {
        internal static readonly List<(Type Type, int Priority)> Layers = new List<(Type, int)>();

        /// <summary>Adds a layer type, built with (BotOwner, int priority), to every brain that activates from now on.</summary>
        public static void AddCustomLayer(Type layerType, int priority) => Layers.Add((layerType, priority));
    }

    // An activating brain gets an instance of every registered layer among its own.
    [HarmonyPatch(typeof(StandartBotBrain), nameof(StandartBotBrain.Activate))]
    internal static class BrainActivatePatch
    {
        [HarmonyPostfix]
        private static void Postfix(StandartBotBrain __instance)
        {
            foreach (var (type, priority) in BrainManager.Layers)
                __instance.Layers.Add(new GameLayer((CustomLayer)Activator.CreateInstance(type, __instance.Owner, priority)));
        }
    }

    // A custom layer as the game's brain asks it.
    internal sealed class GameLayer : BotLayer
    {
        private readonly CustomLayer _layer;

        public GameLayer(CustomLayer layer) : base(layer.BotOwner, layer.Priority) { _layer = layer; }

        public override string Name => _layer.Name;

        public override bool ShallUseNow() => _layer.IsActive();

        public override void Update() => _layer.Update();
    }
}
