using System;
using BepInEx.Bootstrap;

namespace WeekendDropsUI.Services
{
    /// <summary>
    /// Reports Fika's headless/host state when the plugin is present, and gates in-raid world mutation on it.
    /// </summary>
    internal static class FikaCompat
    {
        private const string FikaPluginGuid = "com.fika.core";

        private static bool _probed;
        private static bool _loaded;

        // Resolved Fika state. Both are optional - a Fika version without either still counts as "loaded",
        // but we then conservatively treat the client as NOT mutating the world (deny) since we can't tell.
        private static Func<bool> _headlessGetter;
        private static Func<bool> _hostGetter;

        // ---- Public state ---------------------------------------------------

        /// <summary>True when the Fika plugin is installed and present at runtime.</summary>
        public static bool IsFikaLoaded { get { Probe(); return _loaded; } }

        /// <summary>True when running headless (Fika dedicated server / headless client).</summary>
        public static bool IsHeadless { get { Probe(); return _headlessGetter?.Invoke() ?? false; } }

        /// <summary>True when this client is the Fika raid host/server (players connect TO it).</summary>
        public static bool IsRaidHost { get { Probe(); return _hostGetter?.Invoke() ?? false; } }

        /// <summary>
        /// The single gate for in-raid world mutation (summoning the pickable quest item and the
        /// "Ready for Pickup" spawn markers). These are server-authored - a plain joined client must not run its own
        /// pickable-objective magic and diverge. True when Fika is absent (plain SPT) or when
        /// this client is the Fika host. False on a plain Fika joiner ⇒ deny.
        /// </summary>
        public static bool CanMutateRaidWorld
        {
            get
            {
                if (!IsFikaLoaded) return true;       // plain SPT solo/host
                return IsRaidHost;                    // Fika: only the host mutates the shared world
            }
        }

        /// <summary>One-shot diagnostic line for logs.</summary>
        public static void LogState(string context)
        {
            Probe();
            if (!_loaded)
            {
                Plugin.Log?.LogInfo("[WeekendDrops] Fika state (" + context + "): loaded=false (plain SPT).");
                return;
            }

            Plugin.Log?.LogInfo(
                $"[WeekendDrops] Fika state ({context}): loaded=true headless={IsHeadless} host={IsRaidHost} " +
                $"canMutateWorld={CanMutateRaidWorld} (headlessGetter={_headlessGetter != null}, hostGetter={_hostGetter != null}).");
        }

        // ---- Detection ------------------------------------------------------

        private static void Probe()
        {
            if (_probed) return;
            // Set before the work, so a failed or partial probe is never retried; the getters it
            // left null stay null.
            _probed = true;

            // Presence is decided by the BepInEx plugin GUID alone; the reflection below only
            // resolves the flags.
            _loaded = Chainloader.PluginInfos.ContainsKey(FikaPluginGuid);

            if (!_loaded) return;

            try
            {
                Type backendUtils = FindFikaBackendUtils();
                if (backendUtils == null)
                {
                    Plugin.Log?.LogWarning("[WeekendDrops] Fika present but FikaBackendUtils not found; Fika gating disabled (world summons denied to be safe).");
                    return;
                }

                // Names are tried in order and the first bool property or field found wins, so the
                // lookup covers members named differently across Fika builds.
                _headlessGetter = BoolMember(backendUtils, "IsHeadless", "IsHeadlessGame", "IsDedicatedGame");
                _hostGetter = BoolMember(backendUtils, "IsServer", "IsHost");
                Plugin.Log?.LogInfo($"[WeekendDrops] Fika detected on '{backendUtils.FullName}' (headless flag={_headlessGetter != null}, host flag={_hostGetter != null}).");
            }
            catch (Exception e)
            {
                Plugin.Log?.LogWarning("[WeekendDrops] Fika reflection init failed: " + e.Message);
            }
        }

        private static Func<bool> BoolMember(Type t, params string[] names)
        {
            foreach (string name in names)
            {
                System.Reflection.PropertyInfo p = t.GetProperty(name,
                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic |
                    System.Reflection.BindingFlags.Static);
                // The getter is bound once; a later throw while reading it returns false, which
                // denies mutation.
                if (p != null && p.PropertyType == typeof(bool) && p.GetGetMethod(true) != null)
                    return () => { try { return (bool)p.GetValue(null); } catch { return false; } };

                System.Reflection.FieldInfo f = t.GetField(name,
                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic |
                    System.Reflection.BindingFlags.Static);
                if (f != null && f.FieldType == typeof(bool))
                    return () => { try { return (bool)f.GetValue(null); } catch { return false; } };
            }
            return null;
        }

        private static Type FindFikaBackendUtils()
        {
            // Known full type names are tried first, and only in assemblies whose name starts with
            // "Fika".
            foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                string name = a.GetName().Name;
                if (!name.StartsWith("Fika", StringComparison.OrdinalIgnoreCase)) continue;
                Type t = a.GetType("Fika.Core.Main.Utils.FikaBackendUtils")
                      ?? a.GetType("Fika.Core.Utils.FikaBackendUtils");
                if (t != null) return t;
            }
            // Fallback: scan Fika* assemblies for any type with this simple name.
            foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!a.GetName().Name.StartsWith("Fika", StringComparison.OrdinalIgnoreCase)) continue;
                try
                {
                    // GetTypes can throw when an assembly fails to load fully; that assembly is
                    // skipped.
                    foreach (Type t in a.GetTypes())
                        if (t.Name == "FikaBackendUtils") return t;
                }
                catch { }
            }
            return null;
        }
    }
}
