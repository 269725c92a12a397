/*
 * Drives the plug-in's collection and stats tabs end to end. Each test seeds the server's state,
 * strips every collectible template from the stash before the plug-in loads, optionally adds one
 * item, then opens the panel past Skip and clicks a tab. The checks read the last drawn frame and
 * the server's state: a donation and its refusal, the found-in-raid rule, the empty states and the
 * stats listing. DonateButtons is the shared way these tests see what can be donated.
 */
using System.Linq;
using EFT;
using EFT.InventoryLogic;
using UnityEngine;
using WeekendDrops.Server;
using Xunit;

namespace WeekendDropsUI.Tests
{
    public class CollectionTests
    {
        private const string Skull = "a00000000000000000000003", Lion = "a0000000000000000000000d";

        // The stash holds no collectible but the test's item, put there before the plug-in loads so the tab's scan finds it.
        private static TestHost OpenTab(string tab, System.Action<ServerState> arrange = null, string item = null, bool foundInRaid = true)
        {
            var host = new TestHost(arrange, h =>
            {
                // The template ids of every item in every set are gathered into a HashSet, so
                // testing each stash item is one lookup.
                var tpls = h.Server.Read(s => s.Collection.Sets.SelectMany(x => x.Items).Select(i => i.TemplateId).ToHashSet());
                // ToList snapshots the matches first, so the removals below do not run while the
                // inventory is still being enumerated.
                foreach (var it in GameDriver.Inventory.AllRealPlayerItems.Where(i => tpls.Contains(i.StringTemplateId)).ToList())
                    GameDriver.Controller.TryRunNetworkTransaction(ItemManipulator.Remove(it, GameDriver.Controller, false));
                // foundInRaid is passed through so a test can stock an item that fails the
                // found-in-raid rule.
                if (item != null) GameDriver.AddToStash(item, 1, foundInRaid);
            });
            // Skip is clicked before the tab, so the frames that follow draw the tab's content.
            host.OpenPanel();
            host.Click("Skip");
            host.Click(tab);
            return host;
        }

        [Fact]
        public void DonatingAHeldItemTakesItFromTheStashMarksItDonatedAndCompletesTheSet()
        {
            // With Lion already donated, the held Skull is the one item the set still needs; the
            // "4 / 4 donated" check below depends on this.
            using var host = OpenTab("COLLECTION", s => s.Collection.Sets[0].Items.Single(i => i.TemplateId == Lion).Donated = true, Skull);
            // Only one collectible is held, so exactly one enabled DONATE button is expected.
            Assert.True(host.RunUntil(() => DonateButtons() == 1));
            Assert.True(host.Shows("Gold and Glory") && host.Shows("+200 GP per item") && host.Shows("5% off the GP shop"));

            // The first DONATE opens a confirm dialog naming the set; the second DONATE, in that
            // dialog, sends the donation.
            host.Click("DONATE");
            Assert.True(host.RunUntil(() => host.Shows("It goes into the Gold and Glory set.")));
            host.Click("DONATE");

            Assert.True(host.RunUntil(() => host.Shows("Donated to Gold and Glory")));
            Assert.True(host.RunUntil(() => host.Shows("SET COMPLETE") && host.Shows("4 / 4 donated")), "no prestige ceremony");
            // A donation takes the item out of the stash as well as marking it on the server.
            Assert.DoesNotContain(GameDriver.Inventory.AllRealPlayerItems, i => i.StringTemplateId == Skull);
            Assert.True(host.Server.Read(s => s.Collection.Sets[0].Items.Single(i => i.TemplateId == Skull).Donated));
            // Nothing is left to donate, so no enabled button remains.
            Assert.Equal(0, DonateButtons());
        }

        /// <summary>
        /// Counts only enabled buttons whose text is exactly DONATE in the most recently drawn
        /// frame; a disabled button is not counted.
        /// </summary>
        private static int DonateButtons() => EngineDriver.LastFrame.Count(r => r.Kind == "button" && r.Enabled && r.Text == "DONATE");

        [Fact]
        public void ARefusedDonationClosesTheDialogAndSaysSo()
        {
            using var host = OpenTab("COLLECTION", null, Skull);
            Assert.True(host.RunUntil(() => DonateButtons() == 1));
            host.Click("DONATE");
            // Collections are switched off between opening the dialog and confirming, so the
            // server refuses the donation that follows.
            host.Server.Change(s => s.Collection.Enabled = false);
            host.Click("DONATE");

            Assert.True(host.RunUntil(() => host.Shows("The donation did not go through")));
            // The dialog's confirm text is gone, which shows that the dialog closed on the
            // refusal.
            Assert.False(host.Shows("It goes into"));
            Assert.False(host.Server.Read(s => s.Collection.Sets[0].Items.Single(i => i.TemplateId == Skull).Donated));
        }

        /// <summary>
        /// A found-in-raid item is offered under the rule, an item that is not found in raid is
        /// refused under it, and with the rule off that item is offered; the rule's notice shows
        /// only while the rule is on.
        /// </summary>
        [Theory]
        [InlineData(true, true, true)]
        [InlineData(false, true, false)]
        [InlineData(false, false, true)]
        public void DonateIsOfferedForAnItemInTheStashThatMeetsTheFoundInRaidRule(bool foundInRaid, bool requireFir, bool offered)
        {
            using var host = OpenTab("COLLECTION", s => s.Collection.RequireFoundInRaid = requireFir, Lion, foundInRaid);
            Assert.True(host.RunUntil(() => host.Shows("Lion")));

            Assert.Equal(offered ? 1 : 0, DonateButtons());
            Assert.Equal(requireFir, host.Shows("Only found-in-raid items"));
        }

        [Theory]
        [InlineData("COLLECTION", "Collections are switched off")]
        [InlineData("COLLECTION", "No collection sets")]
        [InlineData("STATS", "No records yet")]
        public void AnEmptyOrDisabledTabShowsItsEmptyState(string tab, string empty)
        {
            // Every case clears sets and records, and only the first also switches collections
            // off, so "switched off" and "No collection sets" are each reached.
            using var host = OpenTab(tab, s =>
            {
                if (empty.StartsWith("Collections")) s.Collection.Enabled = false;
                s.Collection.Sets.Clear();
                s.Records.Records.Clear();
            });
            Assert.True(host.RunUntil(() => host.Shows(empty)));
        }

        [Fact]
        public void StatsTabShowsEachRecordWithItsPreviousBestPlaceDateBeatsAndTheTotals()
        {
            // This test uses the server's default records with no arrange step, so the strings
            // below come from those defaults.
            using var host = OpenTab("STATS");

            Assert.True(host.RunUntil(() => host.Shows("records beaten")));
            // The strings cover a record's value, its previous best, its map and date, how often
            // it was beaten and its GP reward, a value shown in thousands of rubles, a count in
            // raids, a record with no mark, and the GP total.
            foreach (var text in new[] { "Longest kill", "187 m", "Previous best: 142 m", "Customs · 2025-06-06", "Beaten 3×", "+750 GP",
                "840k ₽", "First mark", "3 raids", "Most headshots in a raid", "No mark yet", "1,750 GP" })
                Assert.True(host.Shows(text), "the stats tab lacks " + text);
        }
    }
}
