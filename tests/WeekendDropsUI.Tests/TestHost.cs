using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using EFT;
using HarmonyLib;
using UnityEngine;
using WeekendDrops.Server;
using WeekendDropsUI;
using Xunit;

// The engine, loader and game are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WeekendDropsUI.Tests
{
    /// <summary>Loads the plug-in the way the loader does, into a fresh game in a folder of its own, with the
    /// server stand-in on a free 127.0.0.1 port.</summary>
    public sealed class TestHost : IDisposable
    {
        private static readonly string Url = BackendServer.FreeLocalUrl();

        public string Root { get; }
        public Plugin Plugin { get; }
        public BackendServer Server { get; }
        public List<LogEventArgs> Log { get; } = new List<LogEventArgs>();

        /// <param name="arrange">Changes the server's seed before the plug-in starts.</param>
        /// <param name="beforeLoad">Runs after the game boots and before the plug-in loads (other plug-ins, settings).</param>
        public TestHost(Action<ServerState> arrange = null, Action<TestHost> beforeLoad = null)
        {
            new Harmony("tests").UnpatchAll();
            EngineDriver.Reset();
            Chainloader.PluginInfos.Clear();
            // A fresh game: out of any raid, and the plug-in looks for the optional plug-ins again.
            foreach (var type in new[] { typeof(LootNetInterop), typeof(Integration.LootNetBridge), typeof(Plugin).Assembly.GetType("WeekendDropsUI.Services.FikaCompat") })
                foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(f => !f.IsLiteral && !f.IsInitOnly))
                    field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
            Patches.RaidStatus.OnRaidEnded();
            // Plug-ins of earlier tests stay subscribed to the static events; this game starts without them.
            foreach (var type in new[] { typeof(Services.InRaidProgressTracker), typeof(UI.LoadingScreenPanel) })
                foreach (var ev in type.GetEvents(BindingFlags.Static | BindingFlags.Public))
                    type.GetField(ev.Name, BindingFlags.Static | BindingFlags.NonPublic)?.SetValue(null, null);
            Root = Path.Combine(Path.GetTempPath(), "wd-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Paths.BepInExRootPath = Path.Combine(Root, "BepInEx");
            EngineDriver.PlayerPrefsPath = Path.Combine(Root, "PlayerPrefs.txt");
            EngineDriver.LogWriter = null;
            ManualLogSource.Output = null;
            ManualLogSource.AnyLog += OnLog;

            Environment.SetEnvironmentVariable("SPT_BACKEND_URL", Url);
            Server = new BackendServer(Url) { Log = null };
            if (arrange != null) Server.Change(arrange);
            Server.Start();

            GameDriver.Boot();
            beforeLoad?.Invoke(this);
            Plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            Chainloader.PluginInfos[Plugin.Info.Metadata.GUID] = Plugin.Info;
        }

        private void OnLog(object sender, LogEventArgs e)
        {
            lock (Log) Log.Add(e);
        }

        public List<LogEventArgs> Errors()
        {
            lock (Log) return Log.FindAll(e => e.Level <= LogLevel.Error && e.Level != LogLevel.None);
        }

        public bool Logged(string text)
        {
            lock (Log) return Log.Exists(e => e.Data?.ToString().Contains(text) == true);
        }

        /// <summary>Runs frames, each taking the given game time, in step with real time (replies arrive in real time) until the condition
        /// holds; false when it never did.</summary>
        public bool RunUntil(Func<bool> condition, float seconds = 10f, float frame = 1f / 30f)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < end)
            {
                EngineDriver.Frame(frame);
                if (condition()) return true;
                Thread.Sleep(5);
            }
            return condition();
        }

        /// <summary>Frames for the given game time, letting pending replies land.</summary>
        public void Run(float seconds)
        {
            for (float t = 0; t < seconds; t += 1f / 30f)
            {
                EngineDriver.Frame();
                Thread.Sleep(2);
            }
        }

        /// <summary>Whether the last frame shows the text, in a button or a label.</summary>
        public bool Shows(string text) => EngineDriver.LastFrame.Any(r => r.Alpha > 0f && r.Text.Contains(text, StringComparison.OrdinalIgnoreCase));

        /// <summary>Clicks what shows the text once it is on screen; fails the test when it never shows.</summary>
        public void Click(string text)
        {
            Assert.True(RunUntil(() => EngineDriver.Find(text) != null, 5f), "nothing on screen reads '" + text + "'");
            EngineDriver.Click(text);
            EngineDriver.Frame();
        }

        /// <summary>Opens the panel as a player does: the inventory screen, then the Weekend Drops tab.</summary>
        public void OpenPanel()
        {
            GameDriver.OpenInventory();
            EngineDriver.Frame();
            Assert.True(GameDriver.InventoryScreen.ClickTab("Weekend Drops"), "no Weekend Drops tab");
            Assert.True(RunUntil(() => Shows("Weekly")), "the panel did not open");
        }

        public void Dispose()
        {
            ManualLogSource.AnyLog -= OnLog;
            EngineDriver.Reset();
            Server.Dispose();
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
