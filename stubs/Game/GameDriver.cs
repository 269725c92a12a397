// Stand-in game's host-facing driver (not a game API): boots the menu with the player's profile and lets
// the host move between the menu, the inventory screen and a raid, each a thin call into the game flow.
using System.Collections.Generic;
using System.Linq;
using Comfort.Common;
using EFT.InventoryLogic;
using EFT.UI;
using UnityEngine;

namespace EFT
{
    public static class GameDriver
    {
        public static Inventory Inventory { get; private set; }
        public static InventoryController Controller { get; private set; }
        public static MenuScreen Menu { get; private set; }
        public static InventoryScreen InventoryScreen { get; private set; }

        /// <summary>Creates the application's screens and the player's profile; the main menu shows.</summary>
        public static void Boot()
        {
            Inventory = new Inventory();
            Controller = new InventoryController(Inventory);
            Singleton<ItemFactory>.Instance = new ItemFactory();
            Singleton<GUISounds>.Instance = new GUISounds();
            new GameObject("ItemUiContext").AddComponent<ItemUiContext>().Configure(Controller);
            Menu = new GameObject("MenuScreen").AddComponent<MenuScreen>();
            var inv = new GameObject("InventoryScreen");
            inv.SetActive(false);
            InventoryScreen = inv.AddComponent<InventoryScreen>();
            StartingProfile();
        }

        // What the player owns at the start: coin stacks to deposit, the rifle trade-in's skull and roosters,
        // collectibles found in raid and one not (the lion), and gear.
        private static void StartingProfile()
        {
            AddToStash("5d235b4d86f7742e017bc88a", 50, false);
            AddToStash("5d235b4d86f7742e017bc88a", 20, false);
            AddToStash("5d235b4d86f7742e017bc88a", 5, false);
            AddToStash("69dd0de23dfe95d9e70b5ebb", 6, false);
            AddToStash("69dd0de23dfe95d9e70b5ebb", 4, false);
            AddToStash("a00000000000000000000003", 1, true);
            AddToStash("a00000000000000000000005", 1, true);
            AddToStash("a00000000000000000000005", 1, true);
            AddToStash("a0000000000000000000000d", 1, false);
            AddToStash("a00000000000000000000008", 1, true);
            Inventory.Equip("FirstPrimaryWeapon", new Weapon("a0000000000000000000000a", "assaultRifle"));
            Inventory.Equip("SecuredContainer", new Item("5857a8bc2459772bad15db29"));
        }

        public static void ShowMainMenu()
        {
            InventoryScreen.Close();
            foreach (var end in Object.FindObjectsOfType<UI.SessionEnd.SessionResultExitStatus>()) Object.Destroy(end.gameObject);
            Menu.gameObject.SetActive(true);
        }

        public static void OpenInventory()
        {
            Menu.gameObject.SetActive(false);
            InventoryScreen.Show(Controller);
        }

        /// <summary>Puts a stack of a template into the stash; false when the stash is full.</summary>
        public static bool AddToStash(string templateId, int count, bool foundInRaid) =>
            Inventory.Stash.Grid.Add(new Item(templateId, count) { MarkedAsSpawnedInSession = foundInRaid });

        public static void StartRaid(string location, bool isScav, bool coop = false)
        {
            InventoryScreen.Close();
            Menu.gameObject.SetActive(false);
            MainApplication.Instance.InternalStartGame(location, isScav, coop);
        }

        /// <summary>How the host's kill lands: where it hits, with what, and from how far.</summary>
        public class Shot
        {
            public EBodyPart Part = EBodyPart.Chest;
            public EDamageType Damage = EDamageType.Bullet;
            public float Meters = 25f;
            public string WeaponClass = "assaultRifle";
            public bool Suppressed;
            public bool Optic;
        }

        /// <summary>A living bot of the role that the raid brought in, else one that appears at the distance, dies
        /// to the shot: yours, or another bot's when byBot. False when no raid is running.</summary>
        public static bool Kill(string role, Shot shot, bool byBot = false)
        {
            var world = Singleton<GameWorld>.Instance;
            if (world == null || LocalGame.Current?.State != LocalGame.Phase.Running) return false;
            var me = world.MainPlayer;
            var victim = Bots(role).FirstOrDefault()?.GetPlayer
                ?? world.SpawnBot(role, SideOf(role), me.Position + new Vector3(shot.Meters, 0f, 0f)).GetPlayer;
            var killer = byBot ? world.SpawnBot("assault", EPlayerSide.Savage, victim.Position + new Vector3(0f, 0f, 10f)).GetPlayer : me;
            Weapon weapon = shot.Damage == EDamageType.Bullet
                ? new Weapon("a0000000000000000000000a", shot.WeaponClass) { HasSuppressor = shot.Suppressed, HasOptic = shot.Optic }
                : null;
            victim.ApplyDamageInfo(new DamageInfo { Player = killer, DamageType = shot.Damage, Damage = 1000f, HitPoint = victim.Position, Weapon = weapon }, shot.Part);
            return true;
        }

        /// <summary>The player picks up an item of the template in the running raid; false when no raid is running.</summary>
        public static bool PickUp(string templateId)
        {
            var world = Singleton<GameWorld>.Instance;
            if (world == null || LocalGame.Current?.State != LocalGame.Phase.Running) return false;
            world.MainPlayer.Loot.Add(new Item(templateId));
            return true;
        }

        /// <summary>The game's own airdrop in the running raid, at a point of the map or at one the game picks; false
        /// when no raid is running.</summary>
        public static bool Airdrop(Vector3 at = default)
        {
            var world = Singleton<GameWorld>.Instance;
            if (world == null || LocalGame.Current?.State != LocalGame.Phase.Running) return false;
            world.InitAirdrop(position: at);
            return true;
        }

        /// <summary>The living bots of the role that the running raid brought in.</summary>
        public static List<BotOwner> Bots(string role) =>
            LocalGame.Current?.Bots.Where(b => b.GetPlayer.IsAlive && string.Equals(b.GetPlayer.Role, role, System.StringComparison.OrdinalIgnoreCase)).ToList()
            ?? new List<BotOwner>();

        /// <summary>Puts the first living bot of the role at a point of the map; false when there is none.</summary>
        public static bool MoveBot(string role, float x, float z)
        {
            var bot = Bots(role).FirstOrDefault();
            if (bot == null) return false;
            bot.StopMove();
            bot.GetPlayer.Position = new Vector3(x, bot.Position.y, z);
            return true;
        }

        // PMC roles fight for a faction; every other role is on the Scav side.
        internal static EPlayerSide SideOf(string role)
        {
            var r = (role ?? "").ToLowerInvariant();
            if (r.Contains("usec")) return r == "exusec" ? EPlayerSide.Savage : EPlayerSide.Usec;
            if (r.Contains("bear")) return EPlayerSide.Bear;
            return EPlayerSide.Savage;
        }

        /// <summary>Ends the running raid and shows its end screen; false when no raid is running.</summary>
        public static bool EndRaid(ExitStatus status)
        {
            var game = LocalGame.Current;
            if (game == null || game.State != LocalGame.Phase.Running) return false;
            game.Leave(status);
            new GameObject("SessionResultExitStatus").AddComponent<UI.SessionEnd.SessionResultExitStatus>();
            return true;
        }
    }
}
