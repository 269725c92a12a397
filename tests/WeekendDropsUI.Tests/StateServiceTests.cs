using System;
using System.Net;
using System.Text;
using System.Threading;
using EFT;
using UnityEngine;
using WeekendDrops.Server;
using Xunit;

namespace WeekendDropsUI.Tests
{
    /// <summary>The rules the panel's jobs rest on: how replies are taken, what counts as claimable, what is new.</summary>
    public class StateServiceTests
    {
        // Answers every request with 200 and a body that is not SPT's envelope.
        private sealed class GarbageServer : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            public string Url { get; } = BackendServer.FreeLocalUrl();

            public GarbageServer()
            {
                _listener.Prefixes.Add(Url + "/");
                _listener.Start();
                new Thread(() =>
                {
                    var body = Encoding.UTF8.GetBytes("<html>maintenance</html>");
                    try
                    {
                        while (true)
                        {
                            var ctx = _listener.GetContext();
                            ctx.Response.OutputStream.Write(body, 0, body.Length);
                            ctx.Response.Close();
                        }
                    }
                    catch (Exception) { } // stopped
                }) { IsBackground = true }.Start();
            }

            public void Dispose() => _listener.Close();
        }

        [Theory]
        [InlineData(false, "Weekly endpoint returned NotFound")]
        [InlineData(true, "Parse error")]
        public void ARefusedOrUnparsableReplyKeepsTheLastStateAndFailsTheClaim(bool garbage, string logged)
        {
            using var host = new TestHost();
            using var junk = garbage ? new GarbageServer() : null;
            host.OpenPanel();
            host.Click("SKIP");
            Assert.True(host.RunUntil(() => host.Shows("4,950")));

            // The backend moves: every route now answers 404, or a page that is not JSON.
            Environment.SetEnvironmentVariable("SPT_BACKEND_URL", garbage ? junk.Url : host.Server.BaseUrl + "/moved");
            host.Click("CLAIM TIER 1");

            Assert.True(host.RunUntil(() => host.Logged(logged) && host.Logged("was rejected by the server")));
            host.Run(0.5f);
            Assert.True(host.Shows("4,950") && host.Shows("Kill 20 Scavs") && host.Shows("CLAIM TIER 1"));
            Assert.Empty(EngineDriver.Errors);
        }

        private static void Done(Challenge c)
        {
            c.Completed = true;
            c.Current = c.Target;
        }

        public static TheoryData<string, Action<ServerState>> Claimable => new TheoryData<string, Action<ServerState>>
        {
            // The seed: a completed, unclaimed daily; completed difficulty 3 reaches the first tier.
            { "Rewards to claim: 1 daily, 1 weekly", s => { } },
            // Every daily done: three rewards and the complete-all bonus.
            { "Rewards to claim: 4 daily, 1 weekly", s => s.Daily.Challenges.ForEach(Done) },
            { "Rewards to claim: 3 daily, 1 weekly", s => { s.Daily.Challenges.ForEach(Done); s.Daily.DailyBonusClaimed = true; } },
            // Claimed ones do not count; difficulties 1 + 3 + 2 reach the second tier.
            { "1 weekly reward to claim", s => { s.Daily.Challenges[0].RewardClaimed = true; s.Weekly.ClaimedTiers.Add(3); Done(s.Weekly.Challenges[0]); Done(s.Weekly.Challenges[3]); } },
            // No weekly rewards outside a live weekend.
            { "1 daily reward to claim", s => s.Weekly.IsWeekendActive = false },
        };

        [Theory]
        [MemberData(nameof(Claimable))]
        public void TheClaimReminderCountsTheRewardsWaiting(string body, Action<ServerState> arrange)
        {
            using var host = new TestHost(arrange);

            Assert.True(host.RunUntil(() => host.Shows("Rewards waiting")));
            Assert.Contains(EngineDriver.LastFrame, r => r.Text == body);
        }

        [Fact]
        public void OnlyCompletionsAndTierClaimsNewSinceTheLastFetchAreAnnounced()
        {
            using var host = new TestHost();
            host.OpenPanel();
            host.Click("SKIP");
            Assert.True(host.RunUntil(() => host.Shows("4,950")));

            // Done and claimed elsewhere between two fetches; the GP mark tells when each fetch landed.
            host.Server.Change(s => { Done(s.Weekly.Challenges[0]); s.Weekly.ClaimedTiers.Add(3); s.Weekly.GpCoins = 6000; });
            Reopen(host, "6,000");
            Assert.True(host.Shows("Challenge complete") && host.Shows("Drop unlocked"));
            host.Server.Change(s => s.Weekly.GpCoins = 7000);
            Reopen(host, "7,000");

            Assert.Single(host.Log, l => l.Data.ToString().Contains("Challenge complete: "));
            Assert.True(host.Logged("Challenge complete: Kill 20 Scavs"));
            Assert.Single(host.Log, l => l.Data.ToString().Contains("Tier unlocked: 3"));
        }

        // Closing and opening the panel fetches again.
        private static void Reopen(TestHost host, string gp)
        {
            EngineDriver.QueueKey(KeyCode.F12);
            Assert.True(host.RunUntil(() => !host.Shows("WEEKLY")));
            Assert.True(GameDriver.InventoryScreen.ClickTab("Weekend Drops"));
            Assert.True(host.RunUntil(() => host.Shows(gp)));
        }
    }
}
