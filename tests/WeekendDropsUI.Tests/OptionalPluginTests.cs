/*
 * Runs the plug-in with optional plug-ins loaded before it. The tests cover LootNet loot-value
 * reporting, Fika in headless mode, and a Fika raid host against a joined client for the squad
 * strip and the Supply Run crate. LoadFika sets Fika's headless and server flags before loading
 * Fika's plug-in. EnterRaid starts a raid and then runs one frame so the raid is armed before a
 * test acts.
 */
using System.IO;
using System.Linq;
using EFT;
using EFT.Airdrop;
using Fika.Core;
using Fika.Core.Main.Utils;
using LootNet;
using UnityEngine;
using WeekendDropsUI.Patches;
using WeekendDropsUI.Services;
using Xunit;

namespace WeekendDropsUI.Tests
{
    public class OptionalPluginTests
    {
        private static void LoadFika(bool headless, bool server)
        {
            // The flags are set before Fika's plug-in loads, so the Weekend Drops plug-in, loaded
            // after, sees this role.
            FikaBackendUtils.IsHeadless = headless;
            FikaBackendUtils.IsServer = server;
            SettingsTests.Load<FikaPlugin>();
        }

        private static void EnterRaid(TestHost host, string map)
        {
            GameDriver.StartRaid(map, false);
            Assert.True(host.RunUntil(() => RaidStatus.IsInRaid, 20f), "the raid did not start");
            // The plug-in arms the raid on its next frame.
            EngineDriver.Frame();
        }

        [Fact]
        public void LootNetValueIsReportedAndItsSummaryCarriesTheChallengeGp()
        {
            using var host = new TestHost(beforeLoad: h => SettingsTests.Load<LootNetPlugin>());
            host.OpenPanel();
            // Waiting for a daily challenge to show makes sure the menu fetch is done before the
            // raid starts.
            Assert.True(host.RunUntil(() => host.Shows("Kill 20 Scavs")));
            EnterRaid(host, "bigmap");

            GameDriver.PickUp("a00000000000000000000002"); // bitcoin, 450,000
            GameDriver.PickUp("a00000000000000000000008"); // red keycard, 2,000,000
            // The in-raid sample must reach the sum of both pickups: 450,000 + 2,000,000 =
            // 2,450,000.
            Assert.True(host.RunUntil(() => InRaidProgressTracker.LootValue == 2450000, 5f), "the loot value was not sampled in raid");
            // Completes the shotgun daily (1 of 3) worth 200 GP.
            for (int i = 0; i < 2; i++) GameDriver.Kill("assault", new GameDriver.Shot { WeaponClass = "shotgun" });
            GameDriver.EndRaid(ExitStatus.Survived);

            // After extract, the value is reported as the bestExtractValue record, and the
            // server's flag shows that LootNet was active.
            Assert.True(host.RunUntil(() => host.Server.Read(s => s.Records.Records.Single(r => r.Id == "bestExtractValue").Value) == 2450000d), "the loot value was not reported");
            Assert.True(host.Server.Read(s => s.ClientFlags.LootNetActive));
            // The end-of-raid summary shows the challenge GP together with the loot value, written
            // with thousands separators.
            Assert.True(host.RunUntil(() => host.Shows("Weekend Drops challenges: +200 GP")));
            Assert.True(host.Shows("Loot value: 2,450,000"));
        }

        [Fact]
        public void HeadlessFikaDrawsAndRunsNothing()
        {
            using var host = new TestHost(beforeLoad: h => LoadFika(headless: true, server: true));
            var requests = new StringWriter();
            // Every request reaching the server is written to requests; TextWriter.Synchronized
            // serialises writes that come from more than one thread.
            host.Server.Log = TextWriter.Synchronized(requests);

            GameDriver.OpenInventory();
            EngineDriver.Frame();
            // The tab exists and can be clicked, even though nothing will be drawn in it.
            Assert.True(GameDriver.InventoryScreen.ClickTab("Weekend Drops"));
            // Past the menu's start-up grace, when the poll would begin.
            host.Run(10f);

            // With Fika headless, no panel content is drawn and the server receives no request at
            // all.
            Assert.False(host.Shows("Weekly"));
            Assert.Equal("", requests.ToString());
        }

        // Only the raid's host may summon the Supply Run's crate; a joined client shows the plain completion.
        [Theory]
        [InlineData(true, "Supply drop inbound")]
        [InlineData(false, "Bounty complete")]
        public void FikaSquadStripAndSupplyRunDropOnlyOnTheRaidHost(bool raidHost, string toast)
        {
            // Only the active contract id is set, and the raid role comes from the server flag
            // given to LoadFika.
            using var host = new TestHost(s => s.Contracts.ActiveContractId = "ct-supply", h => LoadFika(headless: false, server: raidHost));
            host.OpenPanel();
            // The squad strip is shown on both the raid host and the joined client.
            Assert.True(host.RunUntil(() => host.Shows("Survivor (you)") && host.Shows("Nikita")), "no squad strip");
            EnterRaid(host, "woods");

            // Three pmcBot kills complete the Supply Run on either side.
            for (int i = 0; i < 3; i++) GameDriver.Kill("pmcBot", new GameDriver.Shot());
            Assert.True(host.RunUntil(() => host.Shows(toast)), "no \"" + toast + "\" toast");
            // Longer than the drop's summon delay.
            host.Run(4f);

            // Only the raid host has an airdrop crate in the scene.
            Assert.Equal(raidHost, Object.FindObjectOfType<AirdropBox>() != null);
        }
    }
}
