// Stand-in for the BepInEx 5 loader: the plug-in attributes, BaseUnityPlugin with its Logger and Config,
// the loaded-plugin table and the folders the loader uses.
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = System.Version.TryParse(Version, out var v) ? v : new Version(0, 0);
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }
    }

    /// <summary>The loader's folders; the host names the root.</summary>
    public static class Paths
    {
        public static string BepInExRootPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx");
        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
        public static string PluginPath => Path.Combine(BepInExRootPath, "plugins");
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
        public string Location { get; internal set; }

        public PluginInfo(BaseUnityPlugin instance)
        {
            Instance = instance;
            Metadata = MetadataHelper.Of(instance.GetType());
            Location = instance.GetType().Assembly.Location;
        }
    }

    internal static class MetadataHelper
    {
        /// <summary>
        /// With no BepInPlugin attribute, this stub builds metadata from the type's names.
        /// BepInEx's metadata lookup gives null instead, and its BaseUnityPlugin constructor then
        /// throws.
        /// </summary>
        public static BepInPlugin Of(Type t) =>
            (BepInPlugin)Attribute.GetCustomAttribute(t, typeof(BepInPlugin)) ?? new BepInPlugin(t.FullName, t.Name, "0.0");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var meta = MetadataHelper.Of(GetType());
            Logger = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), false, meta);
            Info = new PluginInfo(this);
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>Every loaded plug-in by GUID; the host fills it as it loads them.</summary>
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
    }
}

namespace BepInEx.Logging
{
    public enum LogLevel { None = 0, Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32, All = 63 }

    public class LogEventArgs : EventArgs
    {
        public object Data { get; }
        public LogLevel Level { get; }
        public ManualLogSource Source { get; }
        public LogEventArgs(object data, LogLevel level, ManualLogSource source) { Data = data; Level = level; Source = source; }
        public override string ToString() => $"[{Level}:{Source.SourceName}] {Data}";
    }

    public class ManualLogSource
    {
        /// <summary>Every source's lines, for whoever listens (the host's console, a test).</summary>
        public static event EventHandler<LogEventArgs> AnyLog;

        /// <summary>Where the lines are written; null keeps them quiet.</summary>
        public static System.IO.TextWriter Output { get; set; } = Console.Out;

        public string SourceName { get; }
        public event EventHandler<LogEventArgs> LogEvent;

        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public void Log(LogLevel level, object data)
        {
            var args = new LogEventArgs(data, level, this);
            // This stub writes every line to Output itself. In BepInEx a ManualLogSource only
            // raises its event, and registered listeners such as the console and disk loggers do
            // the writing.
            Output?.WriteLine(args.ToString());
            LogEvent?.Invoke(this, args);
            AnyLog?.Invoke(this, args);
        }

        public void LogFatal(object data) => Log(LogLevel.Fatal, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogMessage(object data) => Log(LogLevel.Message, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogDebug(object data) => Log(LogLevel.Debug, data);
    }
}
