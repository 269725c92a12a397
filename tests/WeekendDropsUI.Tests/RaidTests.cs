/*
 * Exercises the in-raid side: the loading-screen panel, the kill widget and its toasts, the
 * end-of-raid report, and the per-kill counting in InRaidProgressTracker. The end-to-end tests
 * first wait in AwaitMenuFetch, so challenges are loaded before GameDriver starts a raid;
 * StartRaid then waits out loading and countdown before any kill. Kills made through
 * GameDriver.Kill pass through the game's hooks. The tracker tests instead call RegisterKill,
 * SyncRecords and DeltaForType directly, or listen on its static OnKill, OnContractCrewDeath and
 * OnLongestShot events, removing handlers in finally so later tests do not see them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EFT;
using UnityEngine;
using WeekendDrops.Server;
using WeekendDropsUI.Models;
using WeekendDropsUI.Patches;
using WeekendDropsUI.Services;
using Xunit;

namespace WeekendDropsUI.Tests
{
    public class RaidTests
    {
        private static string ConfigPath(TestHost h) => Path.Combine(h.Root, "BepInEx", "config", "com.alrono.WeekendDrops.cfg");

        // A UI setting written to the config file before the plug-in binds it.
        private static Action<TestHost> Setting(string line) => h =>
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath(h)));
            // Writing the whole file leaves just this one [UI] line, so every other setting keeps
            // its default.
            File.WriteAllText(ConfigPath(h), "[UI]\n" + line + "\n");
        };

        // The menu fetches after its startup grace; with the seed's unclaimed rewards its reminder shows once the fetch is in.
        private static void AwaitMenuFetch(TestHost host)
        {
            EngineDriver.Run(8f);
            // The reminder needs the fetched rewards, so its appearance shows the reply has been
            // handled.
            Assert.True(host.RunUntil(() => host.Shows("Rewards waiting")), "the menu's first fetch did not land");
        }

        private static void StartRaid(TestHost host, bool scav = false)
        {
            GameDriver.StartRaid("bigmap", scav);
            // Runs the loading and countdown lengths back to back, so the raid should be live when
            // the wait below begins.
            EngineDriver.Run(LocalGame.LoadingSeconds + LocalGame.CountdownSeconds);
            Assert.True(host.RunUntil(() => RaidStatus.IsInRaid), "the raid did not start");
            // The plug-in takes up the raid start on its next frame, as no kill can come before it.
            EngineDriver.Frame();
        }

        /// <summary>
        /// Counts only toasts with alpha above zero, so a fully faded toast still drawn in the
        /// frame is not counted.
        /// </summary>
        private static int Toasts(string title) => EngineDriver.LastFrame.Count(r => r.Alpha > 0f && r.Text == title);

        [Fact]
        public void LoadingPanelShowsItsPagesWhileLoadingNotInTheCountdownAndADragMovesIt()
        {
            using var host = new TestHost();
            AwaitMenuFetch(host);
            GameDriver.StartRaid("bigmap", false);

            Assert.True(host.RunUntil(() => host.Shows("Kill 20 Scavs")), "no weekly page while loading");
            var row = EngineDriver.Find("Kill 20 Scavs").ScreenRect;
            // Drags the panel by (−600, −300) pixels from the middle of a row.
            EngineDriver.QueueDrag(row.center, row.center - new Vector2(600f, 300f));
            // The default 0.66 leaving the file shows the drag was saved.
            Assert.True(host.RunUntil(() => !File.ReadAllText(ConfigPath(host)).Contains("Loading panel X = 0.66")), "the drag was not written");
            float x = float.Parse(Regex.Match(File.ReadAllText(ConfigPath(host)), @"Loading panel X = ([\d.]+)").Groups[1].Value, CultureInfo.InvariantCulture);
            // The stored X is a fraction of a 1920-pixel-wide screen: 0.66 − 600 / 1920 = 0.3475,
            // checked to three places.
            Assert.Equal(0.66f - 600f / 1920f, x, 3);
            // While loading, the panel moves from the weekly page to the daily page on its own.
            Assert.True(host.RunUntil(() => host.Shows("Kill 2 PMCs")), "no daily page while loading");

            Assert.True(host.RunUntil(() => RaidStatus.IsDeployCountdown));
            EngineDriver.Frame();
            // Once the deploy countdown starts, the panel is gone.
            Assert.False(host.Shows("Weekend live"));
        }

        [Fact]
        public void LoadingPanelStaysOffWhenItsSettingIsOff()
        {
            using var host = new TestHost(beforeLoad: Setting("Show challenges on loading screen = false"));
            AwaitMenuFetch(host);
            GameDriver.StartRaid("bigmap", false);

            Assert.True(RaidStatus.IsLoadingIntoRaid);
            // With a 1-second limit, RunUntil returns false when the condition never holds, which
            // here shows the panel stayed off.
            Assert.False(host.RunUntil(() => host.Shows("Weekend live"), 1f));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AKillSlidesTheWidgetInWithLiveProgressWhenSetAndF7ShowsIt(bool autoShow)
        {
            using var host = new TestHost(beforeLoad: Setting("Auto-show widget on progress = " + (autoShow ? "true" : "false")));
            AwaitMenuFetch(host);
            StartRaid(host);
            // The seed's scav weekly stands at 8 of 20, and the widget is hidden before any kill.
            Assert.False(host.Shows("8/20"));

            GameDriver.Kill("assault", new GameDriver.Shot());
            // With auto-show on, the widget shows 9/20 within a second; with it off, it stays
            // hidden, so RunUntil's result must equal the setting.
            Assert.Equal(autoShow, host.RunUntil(() => host.Shows("9/20"), 1f));

            EngineDriver.QueueKey(KeyCode.F7);
            Assert.True(host.RunUntil(() => host.Shows("9/20")), "F7 did not show the widget");
        }

        [Fact]
        public void AKillThatCompletesAWeeklyToastsAtOnceAndNotAgainWhenTheServerConfirmsIt()
        {
            using var host = new TestHost();
            AwaitMenuFetch(host);
            StartRaid(host);

            // Killa's kill completes the weekly right away in the raid, with one toast; the second
            // Killa kill must not toast again.
            GameDriver.Kill("bossKilla", new GameDriver.Shot());
            EngineDriver.Frame();
            Assert.True(host.Shows("Kill Killa"));
            Assert.Equal(1, Toasts("Challenge complete"));
            GameDriver.Kill("bossKilla", new GameDriver.Shot());

            GameDriver.EndRaid(ExitStatus.Survived);
            // Frames that take no game time, so the live toast is still on screen when the confirmation lands.
            Assert.True(host.RunUntil(() => host.Logged("Challenge complete: Kill Killa"), frame: 0f), "the server did not confirm it");
            EngineDriver.Frame();
            // After the server confirms the completion, the count stays 1: the confirmation is not
            // toasted a second time.
            Assert.Equal(1, Toasts("Challenge complete"));
        }

        [Fact]
        public void AKillThatCompletesADailyToastsOnce()
        {
            using var host = new TestHost();
            AwaitMenuFetch(host);
            StartRaid(host);

            // Three headshot kills reach the daily's target of 3; the fourth must not repeat the
            // toast.
            for (int i = 0; i < 3; i++) GameDriver.Kill("assault", new GameDriver.Shot { Part = EBodyPart.Head });
            EngineDriver.Frame();
            Assert.True(host.Shows("Land 3 headshot kills in one raid · +250 GP"));
            GameDriver.Kill("assault", new GameDriver.Shot { Part = EBodyPart.Head });
            EngineDriver.Frame();
            Assert.Equal(1, Toasts("Daily complete"));
        }

        [Fact]
        public void AKillBeyondThePersonalBestToastsTheLongestShot()
        {
            using var host = new TestHost();
            AwaitMenuFetch(host);
            StartRaid(host);

            // 200 m beats the seed's best of 187 m, so the toast names both distances.
            GameDriver.Kill("assault", new GameDriver.Shot { Meters = 200f });
            EngineDriver.Frame();
            Assert.True(host.Shows("Longest shot: 200 m"));
            Assert.True(host.Shows("Beats your old best of 187 m"));
        }

        [Fact]
        public void ExtractSendsEveryCounterOfTheRaidTheRecordBeatsToastAndThePanelShowsTheProgress()
        {
            // One challenge per counter of the report, with what the kills below add to it.
            const string expected = "KillScavs=2 KillPMCs=1 KillBoss=1 KillCultists=1 KillPriest=1 KillRaiders=1 KillRogues=1 " +
                "MeleeKills=1 KillHeadshots=1 GrenadeKills=1 KillLegs=1 KillArms=1 KillStomach=1 KillsSuppressed=1 " +
                "KillsWithOptic=1 KillsIronSights=3 KillsAtDistance=1 KillsWithWeaponClass=1 ScavKills=6 ScavExtract=1";
            // Every added challenge has target 99, so none completes during the test. Each takes a
            // 100 m minimum, the shotgun class and Killa as boss, so the kills below are tallied
            // against those terms.
            using var host = new TestHost(s => s.Weekly.Challenges.AddRange(expected.Split(' ').Select(p => p.Split('=')[0]).Select(t =>
                new Challenge { Id = "t-" + t, Type = t, Description = t, Target = 99, MinDistanceMeters = 100, TargetWeaponClass = "shotgun", TargetBoss = "Killa" })));
            AwaitMenuFetch(host);
            StartRaid(host, scav: true);

            // As the expected string records, all six kills count toward ScavKills because the
            // raid is a Scav raid, and only this 150 m kill reaches KillsAtDistance's 100 m.
            GameDriver.Kill("assault", new GameDriver.Shot { Part = EBodyPart.Head, Meters = 150f, WeaponClass = "shotgun", Suppressed = true, Optic = true });
            GameDriver.Kill("usec", new GameDriver.Shot { Part = EBodyPart.LeftLeg });
            GameDriver.Kill("bossKilla", new GameDriver.Shot { Part = EBodyPart.RightArm });
            GameDriver.Kill("sectantPriest", new GameDriver.Shot { Part = EBodyPart.Stomach, Damage = EDamageType.GrenadeFragment });
            GameDriver.Kill("pmcBot", new GameDriver.Shot { Damage = EDamageType.Melee });
            GameDriver.Kill("exUsec", new GameDriver.Shot());
            GameDriver.EndRaid(ExitStatus.Survived);

            // The raid's headshot gives the record toast for most headshots in a raid.
            Assert.True(host.RunUntil(() => host.Shows("New record: Most headshots in a raid")), "no record toast");
            Assert.Equal(expected, host.Server.Read(s => string.Join(" ", s.Weekly.Challenges.Where(c => c.Id.StartsWith("t-")).Select(c => c.Type + "=" + c.Current))));

            GameDriver.ShowMainMenu();
            host.OpenPanel();
            // The seed's scav weekly at 8, plus this raid's two scav kills, gives 10 / 20.
            Assert.True(host.RunUntil(() => host.Shows("10 / 20")), "the panel does not show the raid's progress");
        }

        [Fact]
        public void KillsCarryTheFlagsOfVictimHitAndWeaponAndOthersKillsGoToTheContractTally()
        {
            using var host = new TestHost();
            // No menu fetch is needed: building flags and the crew tally need only a live raid.
            StartRaid(host);
            var flags = new List<string>();
            var crew = new List<string>();
            Action<string[]> onKill = f => flags.Add(string.Join(" ", f));
            Action<string> onCrew = crew.Add;
            InRaidProgressTracker.OnKill += onKill;
            InRaidProgressTracker.OnContractCrewDeath += onCrew;
            try
            {
                GameDriver.Kill("assault", new GameDriver.Shot { Part = EBodyPart.Head, Meters = 120f, Suppressed = true, Optic = true });
                GameDriver.Kill("sectantPriest", new GameDriver.Shot { Part = EBodyPart.Stomach, Damage = EDamageType.GrenadeFragment });
                GameDriver.Kill("pmcBot", new GameDriver.Shot { Part = EBodyPart.LeftLeg, Damage = EDamageType.Melee });
                // A bot's kill of the boss adds no flags; it goes to the contract tally under its
                // role.
                GameDriver.Kill("bossKilla", new GameDriver.Shot(), byBot: true);
            }
            finally
            {
                InRaidProgressTracker.OnKill -= onKill;
                InRaidProgressTracker.OnContractCrewDeath -= onCrew;
            }

            // Each player kill carries both distance flags whatever its range; the range is
            // applied when a challenge counts them, as DeltaForType's rows show.
            const string distance = "KillsAtDistance KillsAtDistanceSingleRaid";
            Assert.Equal(new[]
            {
                $"KillScavs KillHeadshots KillsSuppressed KillsWithOptic {distance} KillsWithWeaponClass KillsSingleRaid",
                $"KillScavs KillCultists KillPriest GrenadeKills KillStomach {distance} KillsSingleRaid",
                $"KillRaiders MeleeKills KillLegs {distance} KillsSingleRaid",
            }, flags);
            Assert.Equal(new[] { "bossKilla" }, crew);
        }

        // A raid's kills: a 150 m shotgun kill, a 60 m PMC kill, Killa at 100 m and a cultist priest.
        private static void SampleRaid(bool scavRaid)
        {
            InRaidProgressTracker.StartRaid("bigmap", scavRaid);
            InRaidProgressTracker.RegisterKill(true, false, false, headshot: true, grenade: false, weapClass: "Shotgun", distanceMeters: 150);
            InRaidProgressTracker.RegisterKill(false, true, false, false, false, weapClass: "assaultRifle", distanceMeters: 60);
            InRaidProgressTracker.RegisterKill(false, false, true, false, false, role: "bossKilla", distanceMeters: 100);
            InRaidProgressTracker.RegisterKill(true, false, false, false, false, isCultist: true, isPriest: true, role: "sectantPriest");
        }

        [Theory]
        [InlineData("KillsAtDistance", 100, null, null, false, 2)]
        [InlineData("KillsWithWeaponClass", 0, "shotgun", null, false, 1)]
        [InlineData("KillsWithWeaponClass", 0, null, null, false, 0)]
        [InlineData("KillBoss", 0, null, "Killa", false, 1)]
        [InlineData("KillBoss", 0, null, "Tagilla", false, 0)]
        [InlineData("KillBoss", 0, null, null, false, 1)]
        [InlineData("KillsSingleRaid", 0, null, null, false, 4)]
        [InlineData("ScavKills", 0, null, null, false, 0)]
        [InlineData("ScavKills", 0, null, null, true, 4)]
        [InlineData("NoSuchType", 0, null, null, false, 0)]
        public void DeltaForTypeCountsTheRaidsKillsByTheChallengesTerms(string type, int minMeters, string weaponClass, string boss, bool scavRaid, int expected)
        {
            SampleRaid(scavRaid);
            // Against SampleRaid's four kills: at least 100 m counts the 150 m and 100 m kills
            // (2); "shotgun" matches the kill registered as "Shotgun"; no boss name counts any
            // boss; ScavKills counts all four, but only in a Scav raid; an unknown type counts 0.
            Assert.Equal(expected, InRaidProgressTracker.DeltaForType(type, minMeters, weaponClass, boss));
        }

        [Theory]
        [InlineData("bossKilla", "Killa", true)]
        [InlineData(" BossKnight ", "knight", true)]
        [InlineData("bossKilla", "Tagilla", false)]
        [InlineData("followerBully", "Bully", false)]
        [InlineData("", "", false)]
        [InlineData(null, "Killa", false)]
        public void BossIdMatchesTheSpawnRoleToTheTargetsName(string role, string target, bool matches)
        {
            // The rows expect a role to match a boss name regardless of case and surrounding
            // spaces, once its "boss" prefix is set aside; a follower, an empty role and a null
            // role do not match.
            Assert.Equal(matches, BossId.Matches(role, target));
        }

        [Theory]
        [InlineData(150, 151, true)]
        [InlineData(150, 150, false)]
        [InlineData(0, 100, true)]
        [InlineData(0, 99, false)]
        public void APersonalBestNeedsAStrictBeatAtOrAboveTheFloor(int best, int meters, bool beats)
        {
            // Seeds the longest-kill record before the raid starts.
            InRaidProgressTracker.SyncRecords(new RecordsStateDto { Records = new List<RecordDto> { new RecordDto { Id = "longestKill", Value = best } } });
            InRaidProgressTracker.StartRaid("bigmap", false);
            var shots = new List<(int, int)>();
            Action<int, int> onShot = (m, prev) => shots.Add((m, prev));
            InRaidProgressTracker.OnLongestShot += onShot;
            // A beat needs more meters than the best and at least 100 m: from 0, 100 counts and 99
            // does not. The event carries the new distance and the old best.
            try { InRaidProgressTracker.RegisterKill(true, false, false, false, false, distanceMeters: meters); }
            finally { InRaidProgressTracker.OnLongestShot -= onShot; }

            Assert.Equal(beats ? new[] { (meters, best) } : new (int, int)[0], shots);
            Assert.Equal(beats ? meters : best, InRaidProgressTracker.PersonalBestMeters);
        }

        [Theory]
        [InlineData(250, 250)]
        [InlineData(150, 187)]
        public void ALegacyLongestShotIsSeededOnceAndOnlyWhenItBeatsTheBest(int legacy, int expected)
        {
            using var host = new TestHost(beforeLoad: h =>
            {
                // The old PlayerPrefs value is set before load. After the first fetch, the key is
                // gone, and the server record becomes 250 when 250 beats 187, or stays at 187 when
                // 150 does not.
                PlayerPrefs.SetInt("WeekendDrops_LongestShot", legacy);
                PlayerPrefs.Save();
            });
            AwaitMenuFetch(host);

            Assert.False(PlayerPrefs.HasKey("WeekendDrops_LongestShot"));
            Assert.Equal(expected, host.Server.Read(s => s.Records.Records.First(r => r.Id == "longestKill").Value));
            Assert.Equal(expected, InRaidProgressTracker.PersonalBestMeters);
        }
    }
}
