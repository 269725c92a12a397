using System.Linq;
using BepInEx.Configuration;
using Comfort.Common;
using EFT;
using EFT.Airdrop;
using UnityEngine;
using WeekendDropsUI.Patches;
using WeekendDropsUI.Services;
using Xunit;

namespace WeekendDropsUI.Tests
{
    // The map of every raid: ground at 0, a building over x -50..-30, z 30..50 with its roof at 6.5.
    public class AirdropTests
    {
        private static void KeepReachable(TestHost host, bool on) =>
            ((ConfigEntry<bool>)host.Plugin.Config.Entries.Single(e => e.Definition.Key == "Keep airdrops reachable")).Value = on;

        private static void Raid(TestHost host, string map)
        {
            GameDriver.StartRaid(map, false);
            Assert.True(host.RunUntil(() => RaidStatus.IsInRaid, 20f), "the raid did not start");
            // The plug-in arms the raid, and the bots' brains run, on the next frames.
            host.Run(0.2f);
        }

        // A crate's fall takes 8 s of game time: time runs faster until it is at rest.
        private static AirdropBox Landed(TestHost host)
        {
            Time.timeScale = 10f;
            Assert.True(host.RunUntil(() => Object.FindObjectsOfType<AirdropBox>().Any(b => b.Landed)), "no crate landed");
            return Object.FindObjectsOfType<AirdropBox>().Single();
        }

        private static Vector3 GameAirdrop(TestHost host, float x, float z)
        {
            Raid(host, "bigmap");
            Assert.True(GameDriver.Airdrop(new Vector3(x, 0f, z)));
            return Landed(host).transform.position;
        }

        private static void AssertAt(Vector3 expected, Vector3 actual) =>
            Assert.True(Vector3.Distance(expected, actual) < 0.01f, $"at {actual}, expected {expected}");

        // The crate comes down at the contract's point (the map's own nearest drop point is 35 m off), or where the
        // living crew stands when the hold zone knows it.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ASupplyRunCompletedOnItsMapDropsItsCrateAndToastsTheLanding(bool crewAlive)
        {
            using var host = new TestHost(s => s.Contracts.Contracts.Single(c => c.Id == (s.Contracts.ActiveContractId = "ct-supply")).Active = true,
                crewAlive ? h => SettingsTests.Load<BigBrain.BigBrainPlugin>() : null);
            host.OpenPanel();
            host.Click("CONTRACTS");
            Assert.True(host.RunUntil(() => host.Shows("ABANDON")), "the board has no active contract");
            Raid(host, "woods");
            Assert.True(host.RunUntil(() => LocalGame.Current.Bots.Count == 3), "no crew");
            host.Run(0.2f);

            var expected = new Vector3(120.5f, 0f, -80.25f);
            if (crewAlive)
            {
                // Three defenders of the role that are not the raid's crew die; the crew lives on.
                var me = Singleton<GameWorld>.Instance.MainPlayer;
                for (int i = 0; i < 3; i++)
                    Singleton<GameWorld>.Instance.SpawnBot("pmcBot", EPlayerSide.Savage, Vector3.zero).GetPlayer
                        .ApplyDamageInfo(new DamageInfo { Player = me, Damage = 1000f }, EBodyPart.Chest);
                var crew = LocalGame.Current.Bots.Select(b => b.Position).ToList();
                expected = new Vector3(crew.Average(p => p.x), 0f, crew.Average(p => p.z));
            }
            else for (int i = 0; i < 3; i++) GameDriver.Kill("pmcBot", new GameDriver.Shot());

            Assert.True(host.RunUntil(() => host.Shows("Supply drop inbound")));
            Assert.NotNull(Object.FindObjectOfType<SignalFlare>());
            var crate = Landed(host);
            host.Run(0.1f);

            Assert.True(host.Shows("Supply drop landed"));
            AssertAt(expected, crate.transform.position);
        }

        // Kept reachable, a drop aimed at the roof comes down on the ground beside the building.
        [Fact]
        public void WithKeepReachableOnADropAimedAtTheRoofLandsBesideTheBuilding()
        {
            using var host = new TestHost();
            KeepReachable(host, true);

            var at = GameAirdrop(host, -40f, 40f);

            Assert.True(host.Logged("Airdrop landing check: Moved at (-40, 40) -> "));
            Assert.Equal(0f, at.y);
            Assert.True(at.x > -30f || at.x < -50f || at.z > 50f || at.z < 30f, $"at {at}, under the roof");
        }

        // Open ground is clear, off the map there is no spot, and with the setting off nothing is checked: the crate
        // rests on the roof, within reach of that surface.
        [Theory]
        [InlineData(0f, 100f, true, "Clear", 0f)]
        [InlineData(1000f, 1000f, true, "NoSpot", 0f)]
        [InlineData(-40f, 40f, false, null, 6.5f)]
        public void TheLandingCheckLeavesAClearOrHopelessDropAndIsOffWithTheSetting(float x, float z, bool on, string verdict, float restY)
        {
            using var host = new TestHost();
            KeepReachable(host, on);

            var at = GameAirdrop(host, x, z);

            Assert.Equal(verdict != null, host.Logged("Airdrop landing check:"));
            if (verdict != null) Assert.True(host.Logged($"Airdrop landing check: {verdict} at ({x:F0}, {z:F0})"));
            AssertAt(new Vector3(x, restY, z), at);
            Assert.False(host.Logged("was hanging"));
        }

        // Its centre over the ground beside the wall, a corner on the roof: it is put down on the ground.
        [Fact]
        public void ACrateHangingOnTheRoofEdgeIsPutOnTheGround()
        {
            using var host = new TestHost();

            var at = GameAirdrop(host, -29.5f, 40f);

            Assert.True(host.Logged("Airdrop was hanging at 6.5 m; put down at 0.0 m"));
            AssertAt(new Vector3(-29.5f, 0f, 40f), at);
        }

        // The crate's own colliders are not ground: over its own stack it is put down, over another it rests within
        // reach of that surface, and with nothing but itself below it stays.
        [Theory]
        [InlineData(100f, true, true)]
        [InlineData(100f, false, false)]
        [InlineData(1000f, true, false)]
        public void TryGroundPutsDownOnlyACrateHangingOverASurfaceNotItsOwn(float x, bool ownStack, bool grounded)
        {
            using var host = new TestHost();
            Raid(host, "bigmap");
            var stack = new GameObject("Stack") { layer = LayersMaskController.HighPolyLayer };
            stack.transform.position = new Vector3(x, 1.25f, 0f);
            stack.AddComponent<BoxCollider>().size = new Vector3(2f, 2.5f, 2f);

            var crate = new Vector3(x, 3f, 0f);
            Assert.Equal(grounded, AirdropUnstick.TryGround(crate, ownStack ? stack.GetComponents<Collider>() : null, out var at));
            AssertAt(grounded ? new Vector3(x, 0f, 0f) : crate, at);
        }
    }
}
