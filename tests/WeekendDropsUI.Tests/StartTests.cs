/*
 * Starts the plug-in on a fresh root, checks that it writes its default settings to the config
 * file, then runs one second of frames and expects no engine or log errors and a logged load
 * message.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace WeekendDropsUI.Tests
{
    public class StartTests
    {
        [Fact]
        public void PluginStartsBindsItsSettingsAndRunsFrames()
        {
            using var host = new TestHost();

            var cfg = Path.Combine(host.Root, "BepInEx", "config", "com.alrono.WeekendDrops.cfg");
            Assert.True(File.Exists(cfg));
            var text = File.ReadAllText(cfg);
            Assert.Contains("Widget Key = F7", text);
            Assert.Contains("UI Scale = 1", text);

            EngineDriver.Run(1f);

            Assert.Empty(EngineDriver.Errors);
            Assert.Empty(host.Errors());
            Assert.Contains(host.Log, l => l.Data.ToString().Contains("[WeekendDrops] Loaded"));
        }
    }
}
