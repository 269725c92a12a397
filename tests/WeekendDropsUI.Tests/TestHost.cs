using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using EFT;
using HarmonyLib;
using UnityEngine;
using WeekendDropsUI;

// The engine, loader and game are process-wide, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace WeekendDropsUI.Tests
{
    /// <summary>Loads the plug-in the way the loader does, into a fresh game, in a folder of its own.</summary>
    public sealed class TestHost : IDisposable
    {
        public string Root { get; }
        public Plugin Plugin { get; }
        public List<LogEventArgs> Log { get; } = new List<LogEventArgs>();

        public TestHost()
        {
            new Harmony("tests").UnpatchAll();
            EngineDriver.Reset();
            Chainloader.PluginInfos.Clear();
            Root = Path.Combine(Path.GetTempPath(), "wd-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Paths.BepInExRootPath = Path.Combine(Root, "BepInEx");
            EngineDriver.PlayerPrefsPath = Path.Combine(Root, "PlayerPrefs.txt");
            EngineDriver.LogWriter = null;
            ManualLogSource.Output = null;
            ManualLogSource.AnyLog += OnLog;

            GameDriver.Boot();
            Plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            Chainloader.PluginInfos[Plugin.Info.Metadata.GUID] = Plugin.Info;
        }

        private void OnLog(object sender, LogEventArgs e)
        {
            lock (Log) Log.Add(e);
        }

        public IEnumerable<LogEventArgs> Errors()
        {
            lock (Log) return Log.FindAll(e => e.Level <= LogLevel.Error && e.Level != LogLevel.None);
        }

        public void Dispose()
        {
            ManualLogSource.AnyLog -= OnLog;
            EngineDriver.Reset();
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
