// Stand-in for the Configuration Manager plug-in: a settings window listing every loaded plug-in's
// settings. Plug-ins read DisplayingWindow to keep their own UI out of its way, and hide a setting by
// tagging it with their own ConfigurationManagerAttributes whose Browsable field is false.
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using UnityEngine;

namespace ConfigurationManager
{
    [BepInPlugin("com.bepis.bepinex.configurationmanager", "Configuration Manager", "1.0.0")]
    public class ConfigurationManager : BaseUnityPlugin
    {
        /// <summary>Whether the settings window is open.</summary>
        public bool DisplayingWindow { get; set; }

        private void OnGUI()
        {
            if (!DisplayingWindow) return;
            var area = new Rect(360, 90, 1200, 900);
            GUI.Box(area, "Configuration Manager");
            float y = area.y + 30f;
            foreach (var info in Chainloader.PluginInfos.Values.Where(p => p.Instance != null))
            {
                GUI.Label(new Rect(area.x + 10f, y, 1180f, 22f), info.Metadata.Name);
                y += 24f;
                foreach (var entry in info.Instance.Config.Entries.Where(Browsable))
                {
                    GUI.Label(new Rect(area.x + 30f, y, 1160f, 22f), $"[{entry.Definition.Section}] {entry.Definition.Key} = {entry.GetSerializedValue()}");
                    y += 22f;
                }
            }
        }

        // Each plug-in ships its own copy of the attributes class, so the tag is known by its names only.
        private static bool Browsable(ConfigEntryBase entry)
        {
            foreach (var tag in entry.Description.Tags)
            {
                if (tag == null || tag.GetType().Name != "ConfigurationManagerAttributes") continue;
                if (tag.GetType().GetField("Browsable")?.GetValue(tag) is bool browsable && !browsable) return false;
            }
            return true;
        }
    }
}
