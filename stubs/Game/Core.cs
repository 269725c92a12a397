// Stand-in for the game's shared pieces (Assembly-CSharp): singletons, results, the localisation manager,
// layer masks, template ids and the small table of item names the stand-in knows.
using System;
using System.Collections.Generic;

namespace Comfort.Common
{
    public static class Singleton<T> where T : class
    {
        public static T Instance { get; set; }
        public static bool Instantiated => Instance != null;
        public static void Create(T instance) => Instance = instance;
        public static void Release(T instance) { if (ReferenceEquals(Instance, instance)) Instance = null; }
    }
}

namespace Diz.LanguageExtensions
{
    /// <summary>The outcome of an operation the game ran: it worked, or why not.</summary>
    public interface IResult
    {
        bool Succeed { get; }
        string Error { get; }
    }
}

/// <summary>The game's language service: the language in use and the languages it offers.</summary>
public class LocalizationManager
{
    public static LocalizationManager Instance { get; } = new LocalizationManager();

    public string CurrentCulture { get; set; } = "en";

    public Dictionary<string, string> AvailableCultures { get; } = new Dictionary<string, string>
    {
        ["en"] = "English", ["ru"] = "Русский", ["ge"] = "Deutsch", ["fr"] = "Français", ["es"] = "Español",
        ["it"] = "Italiano", ["pl"] = "Polski", ["cz"] = "Čeština", ["ch"] = "中文", ["jp"] = "日本語", ["kr"] = "한국어"
    };
}

namespace EFT
{
    public static class LayersMaskController
    {
        public const int TerrainLayer = 11;
        public const int HighPolyLayer = 12;
        public static int HighPolyWithTerrainMask => (1 << TerrainLayer) | (1 << HighPolyLayer);
    }

    public struct MongoID
    {
        private readonly string _id;

        public MongoID(string id) { _id = id ?? ""; }

        public static explicit operator MongoID(string id) => new MongoID(id);
        public static implicit operator string(MongoID id) => id._id;

        // Names come from the game's table; an unknown template answers with its own id.
        public string LocalizedShortName() => ItemNames.Table.TryGetValue(_id, out var n) ? n.Short : _id;
        public string LocalizedName() => ItemNames.Table.TryGetValue(_id, out var n) ? n.Name : _id;
        public override string ToString() => _id;
    }

    /// <summary>The templates the stand-in game knows, with their short and full names.</summary>
    public static class ItemNames
    {
        public static readonly Dictionary<string, (string Short, string Name)> Table = new Dictionary<string, (string, string)>
        {
            ["5d235b4d86f7742e017bc88a"] = ("GP", "GP coin"),
            ["69dd0de23dfe95d9e70b5ebb"] = ("TarCoin", "TarCoin"),
            ["5857a8bc2459772bad15db29"] = ("Gamma", "Secure container Gamma"),
            ["a00000000000000000000001"] = ("Roubles", "Roubles"),
            ["a00000000000000000000002"] = ("Bitcoin", "Physical bitcoin"),
            ["a00000000000000000000003"] = ("Skull", "Crystal skull"),
            ["a00000000000000000000004"] = ("Chain", "Golden neck chain"),
            ["a00000000000000000000005"] = ("Rooster", "Golden rooster figurine"),
            ["a00000000000000000000006"] = ("Clock", "Wooden clock"),
            ["a00000000000000000000007"] = ("Moonshine", "Bottle of moonshine"),
            ["a00000000000000000000008"] = ("Keycard", "Red keycard"),
            ["a00000000000000000000009"] = ("Helmet", "Heavy helmet"),
            ["a0000000000000000000000a"] = ("Rifle", "Assault rifle"),
            ["a0000000000000000000000b"] = ("Intel", "Intelligence folder"),
            ["a0000000000000000000000c"] = ("Flash", "Secure flash drive"),
            ["a0000000000000000000000d"] = ("Lion", "Bronze lion"),
            ["a0000000000000000000000e"] = ("Vase", "Antique vase"),
            ["a0000000000000000000000f"] = ("Teapot", "Antique teapot"),
            ["a00000000000000000000010"] = ("Cat", "Cat figurine"),
        };
    }
}
