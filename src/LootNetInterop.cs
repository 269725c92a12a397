using System;
using System.Linq;
using System.Reflection;

namespace WeekendDropsUI
{
    /// <summary>
    /// Optional read-only bridge to the soft dependency LootNet.
    /// Reflection only, no direct assembly reference.
    /// Cache the resolved PropertyInfo, the per-frame path must not
    /// FirstOrDefault over every loaded assembly.
    /// </summary>
    public static class LootNetInterop
    {
        /// <summary>
        /// Set before the lookup, so a failed resolve is never retried; LootNet loading later goes
        /// undetected.
        /// </summary>
        private static bool _resolved;
        private static PropertyInfo _displayValueProp;

        public static bool Available { get { Resolve(); return _displayValueProp != null; } }

        /// <summary>
        /// LootNet.Services.RaidTracker.DisplayValue, the live estimated raid loot value in roubles.
        /// 0 when LootNet is absent or has not measured anything yet.
        /// </summary>
        public static int CurrentLootValue()
        {
            Resolve();
            if (_displayValueProp == null) return 0;
            try
            {
                object v = _displayValueProp.GetValue(null);
                // Non-double values go through Convert, so integer or float properties work as
                // well.
                double d = v is double dd ? dd : Convert.ToDouble(v);
                if (d <= 0) return 0;
                // Large values are capped at int.MaxValue rather than overflowing; 1234.5 rounds
                // to 1234 by banker's rounding.
                return d >= int.MaxValue ? int.MaxValue : (int)Math.Round(d);
            }
            catch
            {
                return 0;
            }
        }

        private static void Resolve()
        {
            if (_resolved) return;
            _resolved = true;
            try
            {
                // Assemblies that throw from GetType are skipped rather than ending the search.
                Type rt = AppDomain.CurrentDomain.GetAssemblies()
                    .Select(a => { try { return a.GetType("LootNet.Services.RaidTracker"); } catch { return null; } })
                    .FirstOrDefault(x => x != null);

                _displayValueProp = rt?.GetProperty("DisplayValue",
                    BindingFlags.Public | BindingFlags.Static);
            }
            catch
            {
                _displayValueProp = null;
            }
        }
    }
}
