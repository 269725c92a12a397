/*
 * Drives the menu panel through its own clicks and keys, then checks both what it draws and what
 * the server state holds afterwards. Most tests build their host through Panel, which opens the
 * panel, clears the first-visit tutorial and waits for the first fetch. RunUntil then steps frames
 * until a condition holds, because replies land some frames after the click that sent them.
 * Arrange delegates alter the server seed before load, and Server.Change alters it mid-test to
 * model actions taken elsewhere. The tests read the header's 4,950 GP as the seed's balance after
 * the pending 750 GP gift is credited on the first fetch.
 */
using System;
using System.IO;
using System.Linq;
using EFT;
using UnityEngine;
using WeekendDrops.Server;
using Xunit;

namespace WeekendDropsUI.Tests
{
    /// <summary>The menu panel's jobs, clicked through its own buttons against the server stand-in.</summary>
    public class PanelTests
    {
        // An enabled button reads the text: no dialog is covering it.
        private static bool Live(string text) => EngineDriver.Find(text)?.Kind == "button";

        /// <summary>
        /// Clicks SKIP because the tutorial opens on a first visit and covers the panel; without
        /// that click, the tabs and buttons later tests click would lie under it.
        /// </summary>
        private static TestHost Panel(Action<ServerState> arrange = null)
        {
            var host = new TestHost(arrange);
            host.OpenPanel();
            host.Click("SKIP");
            // The first fetch has landed once the weekend's countdown shows.
            Assert.True(host.RunUntil(() => host.Shows("ENDS IN")));
            return host;
        }

        /// <summary>
        /// Covers three ways out: the CLOSE button (the null row), Escape and F12. Each must hide
        /// the panel and give the inventory screen its input back.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData(KeyCode.Escape)]
        [InlineData(KeyCode.F12)]
        public void PanelOpensFromTheInventoryTabAndCloses(KeyCode? key)
        {
            using var host = Panel();
            if (key == null) host.Click("CLOSE");
            else EngineDriver.QueueKey(key.Value);

            Assert.True(host.RunUntil(() => !host.Shows("WEEKLY")));
            // The game's screen takes clicks again, so the tab opens the panel anew.
            Assert.True(GameDriver.InventoryScreen.ClickTab("Weekend Drops"));
            Assert.True(host.RunUntil(() => Live("WEEKLY")));
        }

        [Fact]
        public void EscapeClosesTheDepositAndGiftScreensBeforeThePanel()
        {
            using var host = Panel();
            host.Click("DEPOSIT");
            Assert.True(host.Shows("IN YOUR STASH"));
            // Escape must close one layer at a time: here the deposit screen, then below the gift
            // screen opened from it, each time returning to a live panel rather than closing the
            // panel too.
            EngineDriver.QueueKey(KeyCode.Escape);
            Assert.True(host.RunUntil(() => !host.Shows("IN YOUR STASH") && Live("WEEKLY")));

            host.Click("DEPOSIT");
            host.Click("SEND TO A FRIEND");
            Assert.True(host.Shows("RECIPIENT"));
            EngineDriver.QueueKey(KeyCode.Escape);
            Assert.True(host.RunUntil(() => !host.Shows("RECIPIENT") && Live("WEEKLY")));
        }

        [Fact]
        public void WeeklyTabShowsChallengesModifierAndTiersAndClaimsAReachedTier()
        {
            using var host = Panel();
            // The seed holds 3 of 12 points, enough for tier 1.
            Assert.True(host.RunUntil(() => host.Shows("Kill 20 Scavs") && host.Shows("Headhunter Weekend") && host.Shows("3 / 12 pts")));

            // Claiming adds 500 GP (4,950 → 5,450); the server's claimed-tier list then holds 3,
            // which is the value the assertion expects rather than the button's tier number.
            host.Click("CLAIM TIER 1");

            Assert.True(host.RunUntil(() => host.Shows("Claimed") && host.Shows("5,450")));
            Assert.Equal(new[] { 3 }, host.Server.Read(s => s.Weekly.ClaimedTiers.ToArray()));
            Assert.Equal(5450, host.Server.Read(s => s.Weekly.GpCoins));
        }

        [Fact]
        public void ClaimsACompletedDailyAndTheCompleteAllBonus()
        {
            // Every daily is marked complete with current at target, so each collect button and
            // the complete-all bonus are offered from the start.
            using var host = Panel(s => s.Daily.Challenges.ForEach(c => { c.Completed = true; c.Current = c.Target; }));
            host.Click("DAILY");

            host.Click("COLLECT 150 GP");
            // The bonus is clicked only once the first daily's claim is recorded on the server.
            Assert.True(host.RunUntil(() => host.Server.Read(s => s.Daily.Challenges[0].RewardClaimed)));
            host.Click("CLAIM +500 GP");

            Assert.True(host.RunUntil(() => host.Server.Read(s => s.Daily.DailyBonusClaimed)));
            Assert.True(host.RunUntil(() => host.Shows("Bonus collected") && EngineDriver.LastFrame.Any(r => r.Text == "COLLECTED")));
            // 4,950 + 150 for the first daily + 500 for the bonus = 5,600; the other dailies stay
            // uncollected.
            Assert.Equal(4950 + 150 + 500, host.Server.Read(s => s.Weekly.GpCoins));
        }

        [Fact]
        public void TheCompleteAllBonusIsClaimableAgainOnceTheDailiesResetAndAreDoneAgain()
        {
            using var host = Panel(s => s.Daily.Challenges.ForEach(c => { c.Completed = true; c.Current = c.Target; }));
            host.Click("DAILY");
            host.Click("CLAIM +500 GP");
            // The fetch after the claim has landed once the header shows the new balance.
            Assert.True(host.RunUntil(() => host.Shows("5,450") && host.Shows("Bonus collected")));

            // The debug palette's Day: Reset clears the server's bonus flag, and the panel's next
            // fetch drops the collected label. Day: Cmplt All then finishes the dailies again so
            // the bonus can be earned a second time.
            host.Click("DEBUG");
            host.Click("Day: Reset");
            Assert.True(host.RunUntil(() => !host.Server.Read(s => s.Daily.DailyBonusClaimed) && !host.Shows("Bonus collected")));
            host.Click("Day: Cmplt All");
            // The open palette lies over the claim button.
            host.Click("DEBUG");
            host.Click("CLAIM +500 GP");

            Assert.True(host.RunUntil(() => host.Server.Read(s => s.Daily.DailyBonusClaimed) && host.Shows("Bonus collected")));
            // Two bonuses of 500 on 4,950; no single daily reward is collected in this test.
            Assert.Equal(4950 + 500 + 500, host.Server.Read(s => s.Weekly.GpCoins));
        }

        [Fact]
        public void RerollsAWeeklyAndADailyChallengeUntilNoneAreLeft()
        {
            using var host = Panel();
            // REROLL 250 GP opens a confirmation; its REROLL button sends the request.
            host.Click("REROLL 250 GP");
            host.Click("REROLL");
            Assert.True(host.RunUntil(() => host.Shows("Challenge swapped for a new one.") && !host.Shows("Kill 20 Scavs")));

            host.Click("DAILY");
            host.Click("REROLL 250 GP");
            host.Click("REROLL");
            Assert.True(host.RunUntil(() => !host.Shows("Kill 3 enemies with a shotgun")));

            // Two rerolls at 250 GP each cost 500. The count reaching 3 after only two rerolls
            // means the seed starts with one already used.
            Assert.Equal(3, host.Server.Read(s => s.Reroll.Used));
            Assert.Equal(4950 - 500, host.Server.Read(s => s.Weekly.GpCoins));
            // All three used: the buttons stay on screen, disabled.
            Assert.True(host.RunUntil(() => host.Shows("REROLL 250 GP") && !Live("REROLL 250 GP")));
        }

        /// <summary>
        /// Each row makes the server refuse for one reason: all three rerolls used, or 100 GP,
        /// under the 250 cost. The change lands after the confirmation opens, so the panel still
        /// offers the reroll and only the server's reply can say why it fails.
        /// </summary>
        [Theory]
        [InlineData(3, 4950, "No rerolls left.")]
        [InlineData(1, 100, "Not enough GP to reroll.")]
        public void ARerollTheServerRefusesSaysWhy(int used, int gp, string why)
        {
            using var host = Panel();
            host.Click("REROLL 250 GP");
            // Spent elsewhere after the panel last fetched.
            host.Server.Change(s => { s.Reroll.Used = used; s.Weekly.GpCoins = gp; });
            host.Click("REROLL");

            Assert.True(host.RunUntil(() => host.Shows(why)));
            // A refused reroll leaves the first weekly challenge in place.
            Assert.Equal("wk-scavs", host.Server.Read(s => s.Weekly.Challenges[0].Id));
        }

        [Fact]
        public void BuysATrophyWithItsCeremonyAndAnItemWithAToastUntilGpRunsShort()
        {
            using var host = Panel(s => s.Weekly.GpCoins = 4000);
            host.Click("SHOP");

            host.Click("BUY"); // the trophy container comes first
            Assert.True(host.RunUntil(() => host.Shows("SECURE CONTAINER GAMMA SECURED") && host.Shows("SOLD OUT")));
            host.Click("BUY"); // then the bundle
            Assert.True(host.RunUntil(() => host.Shows("Purchased") && host.Shows("-1,200 GP")));
            // 4,000 arranged + the 750 gift credited at the first fetch = 4,750. Minus 3,000 for
            // the trophy and 1,200 for the bundle, that leaves 550.
            Assert.Equal(4750 - 3000 - 1200, host.Server.Read(s => s.Weekly.GpCoins));

            // 550 GP left: the bitcoin at 800 cannot be bought.
            Assert.True(host.RunUntil(() => host.Shows("NOT ENOUGH GP")));
            // Clicking NOT ENOUGH GP must buy nothing; the half-second run gives any request it
            // might send time to reach the server before stock and balance are read.
            host.Click("NOT ENOUGH GP");
            host.Run(0.5f);
            // Bitcoin, trophy and bundle stock, in the seed's order.
            Assert.Equal(new[] { 3, 0, 1 }, host.Server.Read(s => s.Daily.ShopItems.Take(3).Select(i => i.Stock).ToArray()));
            Assert.Equal(550, host.Server.Read(s => s.Weekly.GpCoins));
        }

        [Fact]
        public void NightMarketRevealsACardShowsWhyABuyIsRefusedAndBuys()
        {
            using var host = Panel();
            host.Click("NIGHT MARKET");

            // The cards take no clicks until the market's offers have loaded: flip until one turns.
            Assert.True(host.RunUntil(() =>
            {
                // Stops as soon as the server holds the third card as revealed; until then, each
                // frame clicks a card again.
                if (host.Server.Read(s => s.NightMarket.Cards[2].Revealed)) return true;
                EngineDriver.Click("FLIP TO REVEAL");
                return false;
            }));
            Assert.True(host.RunUntil(() => host.Shows("Rifle kit")));

            // Bought elsewhere between the click and its reply, so no refresh shows it first.
            Assert.True(EngineDriver.Click("BUY · 400 TC"));
            host.Server.Change(s => s.NightMarket.Cards[0].Bought = true);
            EngineDriver.Frame();
            Assert.True(host.RunUntil(() => host.Shows("You already bought this card.")));
            // The refused buy leaves the 2,500 TC balance untouched.
            Assert.Equal(2500, host.Server.Read(s => s.Weekly.Tarcoins));

            // Buys the revealed third card: 2,500 − 1,200 = 1,300 TC, which the header then shows.
            host.Click("BUY · 1,200 TC");

            Assert.True(host.RunUntil(() => host.Shows("1,300")));
            Assert.True(host.Server.Read(s => s.NightMarket.Cards[2].Bought));
            Assert.Equal(1300, host.Server.Read(s => s.Weekly.Tarcoins));
        }

        [Fact]
        public void AcceptsAContractWithItsDialogAndAbandonsIt()
        {
            using var host = Panel();
            host.Click("CONTRACTS");

            // Accepting shows the transmission dialog and sets the server's active contract id.
            host.Click("ACCEPT");
            Assert.True(host.RunUntil(() => host.Shows("INCOMING TRANSMISSION") && host.Shows("Prapor")));
            Assert.Equal("ct-killa", host.Server.Read(s => s.Contracts.ActiveContractId));

            // The first ABANDON opens a confirmation whose own ABANDON button carries it out.
            // Afterwards no ABANDON remains, the active id is empty and the contract gets an
            // 1,800-second cooldown.
            host.Click("ABANDON");
            Assert.True(host.Shows("Abandon contract?"));
            host.Click("ABANDON");

            Assert.True(host.RunUntil(() => !host.Shows("ABANDON")));
            Assert.Equal("", host.Server.Read(s => s.Contracts.ActiveContractId));
            Assert.Equal(1800, host.Server.Read(s => s.Contracts.Contracts[0].CooldownSeconds));
        }

        [Fact]
        public void GiftScreenListsFriendsAndSendsGp()
        {
            using var host = Panel();
            host.Click("DEPOSIT");
            host.Click("SEND TO A FRIEND");
            // ► steps from the first of the two friends to the second.
            host.Click("►");
            Assert.True(host.RunUntil(() => host.Shows("Sasha") && host.Shows("2 / 2")));

            // HALF sets 4,950 / 2 = 2,475 GP, which the send button then reads.
            host.Click("HALF");
            host.Click("SEND 2,475 GP");

            Assert.True(host.RunUntil(() => host.Shows("Delivered to Sasha")));
            // The second friend's 900 GP becomes 3,375, and the sender's 4,950 drops to 2,475.
            Assert.Equal(900 + 2475, host.Server.Read(s => s.Friends[1].GpBalance));
            Assert.Equal(4950 - 2475, host.Server.Read(s => s.Weekly.GpCoins));
        }

        [Fact]
        public void GiftScreenShowsTheReasonOfARefusal()
        {
            using var host = Panel();
            host.Click("DEPOSIT");
            host.Click("SEND TO A FRIEND");
            // The first friend is selected, and the send button offers the whole 4,950 GP.
            Assert.True(host.RunUntil(() => host.Shows("1 / 2") && host.Shows("SEND 4,950 GP")));
            // Nikita left the server after the list was fetched.
            host.Server.Change(s => s.Friends.RemoveAt(0));

            host.Click("SEND 4,950 GP");

            Assert.True(host.RunUntil(() => host.Shows("That player can't receive gifts.")));
            // A refused gift leaves the balance at 4,950.
            Assert.Equal(4950, host.Server.Read(s => s.Weekly.GpCoins));
        }

        [Fact]
        public void DebugButtonsChangeTheServerStateOrShowTestNotifications()
        {
            using var host = Panel();
            host.Click("DEBUG");

            // Wk: Cmplt +1 completes the first weekly on the server, and the panel's toast follows
            // the next fetch.
            host.Click("Wk: Cmplt +1");
            Assert.True(host.RunUntil(() => host.Shows("Challenge complete")));
            Assert.True(host.Server.Read(s => s.Weekly.Challenges[0].Completed));

            // The two notification buttons only draw toasts, so the balance stays at 4,950.
            host.Click("Notif: Daily");
            host.Click("Prestige pay");
            Assert.True(host.RunUntil(() => host.Shows("Daily complete") && host.Shows("SET COMPLETE")));
            Assert.Equal(4950, host.Server.Read(s => s.Weekly.GpCoins));
        }

        [Fact]
        public void EnteringTheMainMenuRemindsOfRewardsAndAnnouncesTheModifier()
        {
            // The host opens no panel here, so the fetch comes from the menu's own background
            // poll.
            using var host = new TestHost();
            GameDriver.OpenInventory();
            // The first poll lands while the player is away from the main menu: nothing is announced.
            Assert.True(host.RunUntil(() => host.Shows("Gift received")));
            Assert.False(host.Shows("Rewards waiting") || host.Shows("Headhunter Weekend"));

            // Entering the main menu brings both messages held back until then: the reminder of
            // the seed's one unclaimed daily and one weekly, and the modifier announcement.
            GameDriver.ShowMainMenu();

            Assert.True(host.RunUntil(() => host.Shows("Rewards to claim: 1 daily, 1 weekly") && host.Shows("Headhunter Weekend")));
        }

        [Fact]
        public void AReceivedGiftShowsItsToastOnce()
        {
            using var host = new TestHost();

            Assert.True(host.RunUntil(() => host.Shows("From Nikita") && host.Shows("+750 GP")));
            // The panel's fetch must neither credit nor toast the gift a second time; the server's
            // pending list is already empty after the first poll.
            host.OpenPanel(); // fetches again
            Assert.True(host.RunUntil(() => host.Shows("4,950")));
            Assert.Single(host.Log, l => l.Data.ToString().Contains("GP gift received"));
            Assert.Empty(host.Server.Read(s => s.Weekly.PendingGifts));
        }

        [Fact]
        public void TheTutorialShowsOnTheFirstVisitAndAgainFromTheGuideButton()
        {
            using var host = new TestHost();
            host.OpenPanel();
            // A first visit opens the 13-step tutorial.
            Assert.True(host.RunUntil(() => host.Shows("STEP 1 OF 13")));

            host.Click("NEXT");
            Assert.True(host.Shows("STEP 2 OF 13"));
            // SKIP closes it and stores 1 under the seen key in PlayerPrefs; GUIDE reopens it at
            // step 1.
            host.Click("SKIP");
            Assert.False(host.Shows("STEP 2 OF 13"));
            Assert.Equal(1, PlayerPrefs.GetInt("WeekendDrops_TutorialSeen_v3", 0));

            host.Click("GUIDE");
            Assert.True(host.Shows("STEP 1 OF 13"));
        }

        [Fact]
        public void TheMenuPollsTheServerEveryRefreshInterval()
        {
            // Writes a 2-second refresh interval before the plug-in binds its config.
            using var host = new TestHost(beforeLoad: h =>
            {
                Directory.CreateDirectory(Path.Combine(h.Root, "BepInEx", "config"));
                File.WriteAllText(Path.Combine(h.Root, "BepInEx", "config", "com.alrono.WeekendDrops.cfg"), "[General]\nRefresh Interval (seconds) = 2\n");
            });
            GameDriver.OpenInventory();
            // The tab label counts unclaimed rewards: 2 with the seed.
            Assert.True(host.RunUntil(() => host.Shows("Gift received") && host.Shows("[tab] Weekend Drops · Weekend live (2)")));

            // Claimed on another device: the next poll brings the tab's count down, with no click here.
            host.Server.Change(s => s.Daily.Challenges[0].RewardClaimed = true);
            float since = Time.unscaledTime;

            Assert.True(host.RunUntil(() => host.Shows("[tab] Weekend Drops · Weekend live (1)")));
            // Well within the default 30 s: frames run faster than real time, so the reply's way back
            // can take a few seconds of game time.
            Assert.InRange(Time.unscaledTime - since, 0f, 15f);
        }
    }
}
