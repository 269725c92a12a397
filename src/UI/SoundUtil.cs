using System;
using System.Collections.Generic;
using BepInEx.Logging;
using Comfort.Common;
using EFT.UI;

namespace WeekendDropsUI.UI
{
    /// <summary>
    /// Plays the game's own UI sounds by name. Callers list a preferred sound and fallbacks; the
    /// first name this game version knows is played.
    /// </summary>
    public static class SoundUtil
    {
        private static ManualLogSource _log;
        // Each unknown name is reported once, not on every click.
        private static readonly HashSet<string> _unknown = new HashSet<string>();

        public static void Init(ManualLogSource log)
        {
            _log = log;
        }

        public static void Play(params string[] names)
        {
            if (names == null) return;
            foreach (var name in names)
            {
                if (string.IsNullOrEmpty(name)) continue;
                if (Enum.TryParse(name, out EUISoundType sound) && Enum.IsDefined(typeof(EUISoundType), sound))
                {
                    try { Singleton<GUISounds>.Instance?.PlayUISound(sound); }
                    catch (Exception ex) { _log?.LogWarning("[WeekendDrops] UI sound failed: " + ex.Message); }
                    return;
                }
                if (_unknown.Add(name)) _log?.LogInfo("[WeekendDrops] UI sound '" + name + "' not in this game version");
            }
        }
    }
}
