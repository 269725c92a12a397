/*
 * Checks how the plug-in's BepInEx config reaches the UI and the server: values read at start and
 * followed on change, stale entries pruned, the Scav switch sent to the server, and the
 * ConfigurationManager window hiding the UI. WriteConfig lays down the file before the host loads
 * the plug-in. Load registers a plug-in as the loader would. Setting finds a bound entry by
 * section and key so a test can change it live.
 */
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using UnityEngine;
using Xunit;

namespace WeekendDropsUI.Tests
{
    public class SettingsTests
    {
        private static string ConfigPath => Path.Combine(Paths.ConfigPath, "com.alrono.WeekendDrops.cfg");

        // The config file as the player left it before the game starts.
        internal static void WriteConfig(string text)
        {
            Directory.CreateDirectory(Paths.ConfigPath);
            File.WriteAllText(ConfigPath, text);
        }

        // As the loader does: the plug-in on its own object, listed by GUID.
        internal static T Load<T>() where T : BaseUnityPlugin
        {
            var plugin = new GameObject("BepInEx_Manager " + typeof(T).Name).AddComponent<T>();
            // Lists the info under its GUID as the loader records it, so code that looks plug-ins
            // up through Chainloader.PluginInfos finds this one.
            Chainloader.PluginInfos[plugin.Info.Metadata.GUID] = plugin.Info;
            return plugin;
        }

        private static ConfigEntry<T> Setting<T>(TestHost host, string section, string key) =>
            (ConfigEntry<T>)host.Plugin.Config.Entries.Single(e => e.Definition.Section == section && e.Definition.Key == key);

        [Fact]
        public void UiScaleIsReadFromTheFileAndFollowsAChange()
        {
            using var host = new TestHost(beforeLoad: h => WriteConfig("[UI]\nUI Scale = 1.5\n"));
            host.OpenPanel();
            // Button height follows the scale: the asserted values give 45 px at 1.5 and 30 px at
            // 1.
            Assert.Equal(45f, EngineDriver.Find("CLOSE").ScreenRect.height, 1);

            // Changing the bound entry at runtime takes effect by the next frame.
            Setting<float>(host, "UI", "UI Scale").Value = 1f;
            EngineDriver.Frame();

            Assert.Equal(30f, EngineDriver.Find("CLOSE").ScreenRect.height, 1);
        }

        [Fact]
        public void StaleEntriesArePrunedAtStartAndBoundValuesKept()
        {
            using var host = new TestHost(beforeLoad: h => WriteConfig("[UI]\nUI Scale = 1.25\nCompact mode = true\n\n[Legacy]\nSound volume = 0.5\n"));

            var text = File.ReadAllText(ConfigPath);
            // The two unbound entries, Compact mode and [Legacy] Sound volume, are removed along
            // with their section; the bound UI Scale keeps the file's 1.25.
            Assert.Contains("UI Scale = 1.25", text);
            Assert.DoesNotContain("Compact mode", text);
            Assert.DoesNotContain("[Legacy]", text);
            Assert.True(host.Logged("[WeekendDrops] Pruned 2 stale config entries"));
        }

        [Fact]
        public void DisabledScavChallengesGoToTheServerWhichLeavesThemOut()
        {
            using var host = new TestHost(beforeLoad: h => WriteConfig("[Challenges]\nDisable Scav challenges = true\n"));
            host.OpenPanel();

            Assert.True(host.RunUntil(() => host.Shows("Kill 20 Scavs")));
            Assert.True(host.Server.Read(s => s.ClientFlags.ScavChallengesDisabled));
            Assert.False(host.Shows("while playing as a Scav"));
        }

        [Fact]
        public void ConfigurationManagerWindowHidesOurUiAndListsOnlyBrowsableSettings()
        {
            ConfigurationManager.ConfigurationManager manager = null;
            using var host = new TestHost(beforeLoad: h => manager = Load<ConfigurationManager.ConfigurationManager>());
            host.OpenPanel();

            manager.DisplayingWindow = true;
            EngineDriver.Frame();
            // While the window is open, the panel's text is not drawn, and only browsable entries
            // are listed, so Refresh Interval is absent.
            Assert.True(host.Shows("[UI] UI Scale = 1"));
            Assert.False(host.Shows("Refresh Interval"));
            Assert.False(host.Shows("Weekly"));

            manager.DisplayingWindow = false;
            EngineDriver.Frame();
            Assert.True(host.Shows("Weekly"));
        }
    }
}
