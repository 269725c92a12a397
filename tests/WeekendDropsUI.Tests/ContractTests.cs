/*
 * Carries contracts from the menu board through the raid to the report. Each test puts an active
 * contract on the server with Active, opens the board so the menu fetch picks the contract up,
 * then starts a raid and waits for it to run. Bots are killed through GameDriver, either by the
 * player or by another bot, and the checks read toasts, log lines and the server's state. Other
 * tests cover the crew's hold behaviour with BigBrain loaded, the re-patching of BigBrain's hook
 * after another owner unpatches it, and matching map ids across their spellings.
 */
using System;
using System.Linq;
using BepInEx.Bootstrap;
using EFT;
using HarmonyLib;
using UnityEngine;
using WeekendDrops.Server;
using Xunit;

namespace WeekendDropsUI.Tests
{
    public class ContractTests
    {
        private const string CrewIntel = "A crew has dug in at this map.";

        // The contract is active on the server; pmcPercent of its raiders come back made as PMCs.
        private static Action<ServerState> Active(string id, int pmcPercent = 0) => s =>
        {
            s.Contracts.ActiveContractId = id;
            // Only the given contract is left active, and every other contract is switched off.
            s.Contracts.Contracts.ForEach(c => c.Active = c.Id == id);
            // The percentage is set for the pmcBot role: at 100 every crew bot is made as a PMC,
            // and at 0 none is.
            s.PmcConversionPercent["pmcBot"] = pmcPercent;
        };

        private static void LoadBigBrain(TestHost host)
        {
            // Adding the plug-in component and registering its Info under its GUID in
            // Chainloader.PluginInfos makes it listed as loaded, as BepInEx's chainloader would
            // list it.
            var bigBrain = new GameObject("BigBrain").AddComponent<BigBrain.BigBrainPlugin>();
            Chainloader.PluginInfos[bigBrain.Info.Metadata.GUID] = bigBrain.Info;
        }

        // The menu fetch has the active contract once the board shows it.
        private static void OpenBoard(TestHost host)
        {
            host.OpenPanel();
            host.Click("CONTRACTS");
        }

        private static void Raid(TestHost host, string map, bool withBots = true)
        {
            // The raid is only started after the board shows ABANDON, which needs the active
            // contract from the menu fetch.
            Assert.True(host.RunUntil(() => host.Shows("ABANDON")), "the board has no active contract");
            GameDriver.StartRaid(map, false);
            // With withBots false only the running phase is awaited, for raids where no spawned
            // bot is needed.
            Assert.True(host.RunUntil(() => LocalGame.Current?.State == LocalGame.Phase.Running && (!withBots || LocalGame.Current.Bots.Count > 0)));
        }

        /// <summary>
        /// A single default shot is shared by every kill in these tests, with all of its fields
        /// left unset.
        /// </summary>
        private static readonly GameDriver.Shot Shot = new GameDriver.Shot();

        [Fact]
        public void KillingTheBountyTargetCompletesItAndTheReportAfterExtractPaysIt()
        {
            using var host = new TestHost();
            OpenBoard(host);
            host.Click("ACCEPT");
            Raid(host, "bigmap");

            // The bounty raid spawns exactly one bot, and that bot is the target.
            Assert.Equal("bossKilla", Assert.Single(LocalGame.Current.Bots).GetPlayer.Role);
            GameDriver.Kill("bossKilla", Shot);
            Assert.True(host.RunUntil(() => host.Shows("Bounty complete")));
            // Completion is shown in raid, but payment comes only after extract: the pay is logged
            // and the contract is sealed once the raid has ended.
            GameDriver.EndRaid(ExitStatus.Survived);

            Assert.True(host.RunUntil(() => host.Logged("Contract 'ct-killa' completed and paid")));
            Assert.True(host.Server.Read(s => s.Contracts.Contracts.Single(c => c.Id == "ct-killa").Sealed));
        }

        [Fact]
        public void ABountyIgnoresDeathsNotYoursAndCompletesOncePerRaid()
        {
            using var host = new TestHost(Active("ct-killa"));
            OpenBoard(host);
            Raid(host, "bigmap");

            // A kill made by another bot must not complete a bounty.
            GameDriver.Kill("bossKilla", Shot, byBot: true);
            host.Run(0.5f);
            Assert.False(host.Shows("Bounty complete"));

            // Two kills by the player in one raid must still produce a single completion toast.
            GameDriver.Kill("bossKilla", Shot);
            GameDriver.Kill("bossKilla", Shot);
            host.Run(0.5f);
            Assert.Single(EngineDriver.LastFrame, r => r.Text == "Bounty complete");
        }

        [Fact]
        public void CrewBotsMadeAsPmcsAreLabelledAndTheCrewCompletesOnYourKillsAndOthersTogether()
        {
            using var host = new TestHost(Active("ct-crew", pmcPercent: 100));
            OpenBoard(host);
            Raid(host, "rezervbase");

            // At 100 percent every bot's nickname begins with pmcUSEC or pmcBEAR followed by a
            // space.
            Assert.All(LocalGame.Current.Bots, b => Assert.Matches("^pmc(USEC|BEAR) ", b.GetPlayer.Nickname));
            Assert.Equal(5, GameDriver.Bots("pmcBot").Count);
            // Kills 0 and 2 are the player's and kills 1 and 3 are made by bots; four of the five
            // crew down is not yet a completion.
            for (int i = 0; i < 4; i++) GameDriver.Kill("pmcBot", Shot, byBot: i % 2 == 1);
            host.Run(0.2f);
            Assert.False(host.Shows("Bounty complete"));

            // The fifth kill, made by a bot, completes the crew, so kills of both kinds count
            // together; the log tags this last kill as not yours.
            GameDriver.Kill("pmcBot", Shot, byBot: true);
            Assert.True(host.RunUntil(() => host.Shows("Bounty complete")));
            Assert.True(host.Logged("crew down 5/5 (pmcBot, not your kill)"));
        }

        [Fact]
        public void ACrewBotMadeAsAPmcCountsAsItsLabelAndAPlainPmcAsAPmc()
        {
            using var host = new TestHost(Active("ct-crew", pmcPercent: 100));
            OpenBoard(host);
            Raid(host, "rezervbase");

            // The two crew bots made as PMCs are reported under raider and the plain pmcBEAR under
            // pmc, which gives raider=2 pmc=1 in the report.
            GameDriver.Kill("pmcBot", Shot);
            GameDriver.Kill("pmcBot", Shot);
            GameDriver.Kill("pmcBEAR", Shot);
            GameDriver.EndRaid(ExitStatus.Survived);

            Assert.True(host.RunUntil(() => host.Logged("Reporting raid result")));
            Assert.True(host.Logged("scav=0 pmc=1 boss=0 cult=0 priest=0 raider=2 "));
        }

        [Theory]
        [InlineData("rezervbase", true)]
        [InlineData("woods", false)]
        public void IntelShowsAfterItsDelayOnTheContractsMapOnlyAndF7ShowsItAgain(string map, bool onMap)
        {
            using var host = new TestHost(Active("ct-crew"));
            OpenBoard(host);
            // Bots are not awaited, because the woods case is run on a map that is not the
            // contract's.
            Raid(host, map, withBots: false);

            // Intel is hidden at the start, comes after its delay on either map, and is shown only
            // on the contract's own map.
            Assert.False(host.Shows(CrewIntel));
            Assert.True(host.RunUntil(() => host.Logged("Contract intel:")));
            host.Run(0.2f);
            Assert.Equal(onMap, host.Shows(CrewIntel));

            // Once the intel has hidden itself, F7 brings it back, again only on the contract's
            // map.
            Assert.True(host.RunUntil(() => !host.Shows(CrewIntel)));
            EngineDriver.QueueKey(KeyCode.F7);
            host.Run(0.5f);
            Assert.Equal(onMap, host.Shows(CrewIntel));
        }

        [Fact]
        public void AHeldCrewBotMovedAwayIsWalkedBackToItsPost()
        {
            using var host = new TestHost(Active("ct-crew"), LoadBigBrain);
            OpenBoard(host);
            Raid(host, "rezervbase");
            // The contract's spawn point on the server is taken as the crew's home.
            var spawn = host.Server.Read(s => s.Contracts.Contracts.Single(c => c.Id == "ct-crew").Spawn);
            var home = new Vector3(spawn.X, spawn.Y, spawn.Z);

            var bot = GameDriver.Bots("pmcBot").First();
            // One crew bot is moved 80 m along x, well outside the 41 m allowed below.
            GameDriver.MoveBot("pmcBot", home.x + 80f, home.z);
            // Time is sped up so the walk back fits within the 15 s wait.
            Time.timeScale = 5f;

            // Back within its idle area: its post sits on the spread ring, and it strolls within the patrol radius.
            Assert.True(host.RunUntil(() => Vector3.Distance(bot.Position, home) <= 30f + 10f + 1f, 15f));
            // The log must also show that the bot was noticed as strayed.
            Assert.True(host.Logged("strayed"));
        }

        [Fact]
        public void BigBrainsHookStrippedFromTheBrainIsPutBackOnTheFirstFrame()
        {
            using var host = new TestHost(beforeLoad: LoadBigBrain);
            // AccessTools finds Activate on StandartBotBrain by name, which gives the method whose
            // patches are checked.
            var activate = AccessTools.Method(typeof(StandartBotBrain), "Activate");
            // Another plug-in unpatching the method for every owner.
            new Harmony("other").Unpatch(activate, HarmonyPatchType.All);

            // A single frame is enough for the plug-in to put the hook back.
            EngineDriver.Frame();

            // BigBrain's Harmony id is an owner again in Activate's patch info.
            Assert.Contains("xyz.drakia.bigbrain", Harmony.GetPatchInfo(activate).Owners);
        }

        /// <summary>
        /// Surrounding spaces and letter case are ignored, the display name Customs matches bigmap,
        /// RezervBase matches reserve, and the day and night Factory ids match. Woods and bigmap do
        /// not match, and two empty ids do not match either.
        /// </summary>
        [Theory]
        [InlineData("bigmap", " Customs ", true)]
        [InlineData("RezervBase", "reserve", true)]
        [InlineData("factory4_night", "factory4_day", true)]
        [InlineData("woods", "bigmap", false)]
        [InlineData("", "", false)]
        public void MapIdsMatchAcrossTheirSpellings(string a, string b, bool match)
        {
            Assert.Equal(match, MapId.Matches(a, b));
        }
    }
}
