/*
 * Tests for moving GP coins and TarCoins into the weekly balance, trading stash items in at the
 * shop, and the collection scan, all run against the starting profile's stash. Each test opens the
 * panel through the inventory tab and clicks buttons by their visible text. It then runs frames
 * until the server's reply shows in the log or on screen. Finally it checks the server's state and
 * what stacks remain in the stash.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EFT;
using EFT.InventoryLogic;
using WeekendDropsUI.Models;
using Xunit;

namespace WeekendDropsUI.Tests
{
    /// <summary>Deposit, trade-in and the collection scan against the starting profile's stash.</summary>
    public class StashTests
    {
        private const string Gp = "5d235b4d86f7742e017bc88a", Tar = "69dd0de23dfe95d9e70b5ebb";
        private const string Skull = "a00000000000000000000003", Rooster = "a00000000000000000000005";
        private const string Lion = "a0000000000000000000000d", Keycard = "a00000000000000000000008";

        /// <summary>
        /// Sizes of every visible stash stack of one template, largest first, so assertions compare
        /// against descending arrays; empty once all are gone.
        /// </summary>
        private static int[] Stacks(string tpl) =>
            GameDriver.Inventory.Stash.GetAllVisibleItems().Where(i => i.StringTemplateId == tpl)
                .Select(i => i.StackObjectsCount).OrderByDescending(n => n).ToArray();

        /// <summary>
        /// Open the panel, skip past the first screen, then go to the shop; both trade-in tests
        /// start here.
        /// </summary>
        private static void OpenShop(TestHost host)
        {
            host.OpenPanel();
            host.Click("SKIP");
            host.Click("SHOP");
        }

        [Fact]
        public void DepositTakesWholeStacksThenOneSplitAndTheServerCreditsIt()
        {
            using var host = new TestHost();
            host.OpenPanel();
            host.Click("SKIP");
            // The button counts 85 coins in the stash: 75 GP (50, 20, 5) plus 10 TarCoins (6, 4).
            host.Click("DEPOSIT 85");
            Assert.True(host.Shows("10 in stash"));
            // Balances are read before depositing so the credit is checked as a difference.
            int gp = host.Server.Read(s => s.Weekly.GpCoins), tc = host.Server.Read(s => s.Weekly.Tarcoins);

            host.Click("HALF");     // 37 of 75 GP: the 20 and the 5 whole, 12 split off the 50
            host.Click("TarCoins");
            for (int i = 0; i < 3; i++) host.Click("＋");     // 3 of 6 + 4 TarCoins: split off the 4
            host.Click("DEPOSIT BOTH");

            Assert.True(host.RunUntil(() => host.Logged("Deposit: +37 GP, +450 TC")));
            Assert.Equal(gp + 37, host.Server.Read(s => s.Weekly.GpCoins));
            // Three TarCoins credit 450 TC, 150 each.
            Assert.Equal(tc + 450, host.Server.Read(s => s.Weekly.Tarcoins));
            // The 20 and 5 left whole and 12 came off the 50, so 38 is the only GP stack left.
            Assert.Equal(new[] { 38 }, Stacks(Gp));
            // The 6 is untouched; 3 came off the 4, leaving 1.
            Assert.Equal(new[] { 6, 1 }, Stacks(Tar));
            // After the fresh fetch, 38 GP and 7 TarCoins leave 45 to deposit.
            Assert.True(host.RunUntil(() => host.Shows((gp + 37).ToString("N0")) && host.Shows("DEPOSIT 45")));
        }

        [Fact]
        public void SplitWithoutAFreeCellTakesNothingAndCreditsNothing()
        {
            using var host = new TestHost(beforeLoad: _ =>
            {
                // Adds single items until AddToStash reports false, filling every free cell so a
                // split has nowhere to go.
                while (GameDriver.AddToStash("a00000000000000000000001", 1, false)) { }
            });
            host.OpenPanel();
            host.Click("SKIP");
            host.Click("DEPOSIT 85");
            int gp = host.Server.Read(s => s.Weekly.GpCoins);

            host.Click("NONE");
            for (int i = 0; i < 3; i++) host.Click("＋");     // 3 GP: smaller than every stack
            host.Click("DEPOSIT 3 GP");

            Assert.True(host.RunUntil(() => host.Logged("Deposit: +0 GP, +0 TC")));
            Assert.True(host.Logged("no free stash cell"));
            // All three GP stacks are intact because no whole stack fits 3.
            Assert.Equal(new[] { 50, 20, 5 }, Stacks(Gp));
            Assert.Equal(gp, host.Server.Read(s => s.Weekly.GpCoins));
        }

        [Fact]
        public void TradeInTakesTheItemsAndTheServerDelivers()
        {
            using var host = new TestHost();
            OpenShop(host);
            Assert.True(host.RunUntil(() => host.Shows("1/1") && host.Shows("2/2")));

            host.Click("TRADE IN");
            host.Click("CONFIRM TRADE");

            Assert.True(host.RunUntil(() => host.Shows("Trade complete")));
            // Stock drops from the 2 the other trade test keeps.
            Assert.Equal(1, host.Server.Read(s => s.Daily.ShopItems.First(i => i.Id == "barter-rifle").Stock));
            Assert.Empty(Stacks(Skull));
            Assert.Empty(Stacks(Rooster));
        }

        [Fact]
        public void TradeInWithTooFewItemsTakesNothing()
        {
            using var host = new TestHost();
            OpenShop(host);
            host.Click("TRADE IN");
            // A rooster leaves the stash after the card counted it.
            var rooster = GameDriver.Inventory.Stash.GetAllVisibleItems().First(i => i.StringTemplateId == Rooster);
            GameDriver.Controller.TryRunNetworkTransaction(ItemManipulator.Remove(rooster, GameDriver.Controller, true));
            host.Click("CONFIRM TRADE");

            Assert.True(host.RunUntil(() => host.Shows("Trade failed")));
            Assert.True(host.RunUntil(() => host.Shows("1/2") && host.Shows("NEED ITEMS")));
            // Nothing was taken: the skull and the remaining rooster are still there.
            Assert.Equal(new[] { 1 }, Stacks(Skull));
            Assert.Equal(new[] { 1 }, Stacks(Rooster));
            Assert.Equal(2, host.Server.Read(s => s.Daily.ShopItems.First(i => i.Id == "barter-rifle").Stock));
        }

        [Theory]
        [InlineData(true, new[] { Skull, Keycard })]
        [InlineData(false, new[] { Skull, Lion, Keycard })]
        public void CollectionScanMarksWhatTheStashHolds(bool requireFir, string[] expected)
        {
            // With found-in-raid required, the scan leaves out the Lion.
            using var host = new TestHost(s => s.Collection.RequireFoundInRaid = requireFir);
            host.OpenPanel();
            host.Click("SKIP");
            host.Click("COLLECTION");

            // Available is null until the panel gets collection state, so the ?. keeps the wait
            // going.
            Assert.True(host.RunUntil(() => Available(host)?.Count > 0));
            Assert.Equal(expected.OrderBy(t => t), Available(host).OrderBy(t => t));
        }

        // What the panel was told can be donated (the collection tab draws from it).
        private static HashSet<string> Available(TestHost host)
        {
            const BindingFlags Inst = BindingFlags.NonPublic | BindingFlags.Instance;
            // Reads private fields by name, so renaming _panel or _collection breaks this helper.
            object panel = typeof(Plugin).GetField("_panel", Inst).GetValue(host.Plugin);
            return ((CollectionStateDto)panel.GetType().GetField("_collection", Inst).GetValue(panel))?.Available;
        }
    }
}
