/*
 * Declares the JSON shapes for a per-raid result summary and for the state read back for daily
 * challenges with shop and reroll data, contracts, the collection, personal records and the night
 * market. Newtonsoft.Json maps each property to its camelCase key, and collections start empty so
 * an absent key gives an empty list rather than null. FetchedAt on the daily and contract states
 * and Available on the collection state are skipped by the serializer and hold only what code
 * assigns after a response is read.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using WeekendDropsUI.Integration;

namespace WeekendDropsUI.Models
{
    /// <summary>
    /// Each kill category is its own integer, and nothing in this class ties the categories to each
    /// other or to a total.
    /// </summary>
    public class RaidResultDto
    {
        [JsonProperty("raidId")] public string RaidId { get; set; }
        [JsonProperty("scavKills")] public int ScavKills { get; set; }
        [JsonProperty("pmcKills")] public int PmcKills { get; set; }
        [JsonProperty("bossKills")] public int BossKills { get; set; }
        [JsonProperty("cultistKills")] public int CultistKills { get; set; }
        [JsonProperty("priestKills")] public int PriestKills { get; set; }
        [JsonProperty("raiderKills")] public int RaiderKills { get; set; }
        [JsonProperty("rogueKills")] public int RogueKills { get; set; }
        [JsonProperty("meleeKills")] public int MeleeKills { get; set; }
        [JsonProperty("headshots")] public int Headshots { get; set; }
        [JsonProperty("grenadeKills")] public int GrenadeKills { get; set; }
        [JsonProperty("legKills")] public int LegKills { get; set; }
        [JsonProperty("armKills")] public int ArmKills { get; set; }
        [JsonProperty("stomachKills")] public int StomachKills { get; set; }
        [JsonProperty("suppressedKills")] public int SuppressedKills { get; set; }
        [JsonProperty("opticKills")] public int OpticKills { get; set; }
        [JsonProperty("ironSightKills")] public int IronSightKills { get; set; }
        /// <summary>
        /// Kill counts keyed by weapon class name; a class with no kills need not appear as a key
        /// at all.
        /// </summary>
        [JsonProperty("weaponClassKills")] public Dictionary<string, int> WeaponClassKills { get; set; } = new Dictionary<string, int>();
        [JsonProperty("modifierKills")] public int ModifierKills { get; set; }
        [JsonProperty("lootValue")] public int LootValue { get; set; }
        [JsonProperty("survived")] public bool Survived { get; set; }
        [JsonProperty("survivedSeconds")] public float SurvivedSeconds { get; set; }
        /// <summary>
        /// One integer per recorded kill distance; LongestKill is a separate field and is not
        /// derived from this list here.
        /// </summary>
        [JsonProperty("killDistances")] public List<int> KillDistances { get; set; } = new List<int>();
        [JsonProperty("longestKill")] public int LongestKill { get; set; }
        [JsonProperty("location")] public string Location { get; set; }
        /// <summary>
        /// Holds role strings as a list, not a set, so repeated roles are kept as separate entries.
        /// </summary>
        [JsonProperty("bossRoles")] public List<string> BossRoles { get; set; } = new List<string>();
        [JsonProperty("isScavRaid")] public bool IsScavRaid { get; set; }
    }

    /// <summary>
    /// Bundles the daily screen's data in one response: the challenge list, reset and restock
    /// countdowns, the daily bonus, shop stock and reroll limits.
    /// </summary>
    public class DailyStateDto
    {
        [JsonProperty("challenges")] public List<DailyChallengeDto> Challenges { get; set; } = new List<DailyChallengeDto>();
        /// <summary>
        /// Countdowns are seconds as of the response; this class stores them as given and does not
        /// tick them down.
        /// </summary>
        [JsonProperty("nextResetSeconds")] public double NextResetSeconds { get; set; }
        [JsonProperty("globalRestockSeconds")] public double GlobalRestockSeconds { get; set; }
        [JsonProperty("dailyBonusGp")] public int DailyBonusGp { get; set; }
        [JsonProperty("dailyBonusClaimed")] public bool DailyBonusClaimed { get; set; }
        [JsonProperty("shopItems")] public List<ShopItemDto> ShopItems { get; set; } = new List<ShopItemDto>();
        /// <summary>
        /// Reroll values are stored exactly as received; for example RerollsUsed 1 and RerollsMax 3
        /// are kept as two numbers, with no remaining count worked out here.
        /// </summary>
        [JsonProperty("rerollEnabled")] public bool RerollEnabled { get; set; }
        [JsonProperty("rerollAvailable")] public bool RerollAvailable { get; set; }
        [JsonProperty("rerollCost")] public int RerollCost { get; set; }
        [JsonProperty("rerollsUsed")] public int RerollsUsed { get; set; }
        [JsonProperty("rerollsMax")] public int RerollsMax { get; set; }
        /// <summary>
        /// Skipped by the serializer, so it stays 0 after deserialization until code sets it.
        /// </summary>
        [JsonIgnore] public float FetchedAt { get; set; }
    }
    /// <summary>
    /// Describes one contract with its map, objective, GP reward, optional dialog and airdrop, and
    /// its state flags; the airdrop position is three separate floats rather than a vector type.
    /// </summary>
    public class ContractDto
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("map")] public string Map { get; set; }
        [JsonProperty("objectiveText")] public string ObjectiveText { get; set; }
        [JsonProperty("flavor")] public string Flavor { get; set; }
        [JsonProperty("zone")] public string Zone { get; set; }
        [JsonProperty("objectiveCount")] public int ObjectiveCount { get; set; }
        /// <summary>
        /// Role names tied to the objective; an absent key leaves this as an empty list.
        /// </summary>
        [JsonProperty("objectiveRoles")] public List<string> ObjectiveRoles { get; set; } = new List<string>();
        [JsonProperty("gpReward")] public int GpReward { get; set; }
        [JsonProperty("dialog")] public string Dialog { get; set; }
        [JsonProperty("dialogSpeaker")] public string DialogSpeaker { get; set; }
        [JsonProperty("triggerAirdrop")] public bool TriggerAirdrop { get; set; }
        /// <summary>
        /// The coordinates are stored whatever TriggerAirdrop says; this class does not link the
        /// flag to them.
        /// </summary>
        [JsonProperty("airdropX")] public float AirdropX { get; set; }
        [JsonProperty("airdropY")] public float AirdropY { get; set; }
        [JsonProperty("airdropZ")] public float AirdropZ { get; set; }
        /// <summary>
        /// Each PostDto is a bare x, y, z triple of floats.
        /// </summary>
        [JsonProperty("hideoutPosts")] public List<PostDto> HideoutPosts { get; set; } = new List<PostDto>();
        [JsonProperty("active")] public bool Active { get; set; }
        [JsonProperty("sealed")] public bool Sealed { get; set; }
        /// <summary>
        /// Seconds as sent in the response, not counted down here.
        /// </summary>
        [JsonProperty("cooldownSeconds")] public double CooldownSeconds { get; set; }
    }

    public class PostDto
    {
        [JsonProperty("x")] public float X { get; set; }
        [JsonProperty("y")] public float Y { get; set; }
        [JsonProperty("z")] public float Z { get; set; }
    }

    public class ContractsStateDto
    {
        /// <summary>
        /// Has no initializer, so it stays null when the response leaves the key out.
        /// </summary>
        [JsonProperty("activeContractId")] public string ActiveContractId { get; set; }
        [JsonProperty("pickAvailable")] public bool PickAvailable { get; set; }
        [JsonProperty("nextRefreshSeconds")] public double NextRefreshSeconds { get; set; }
        [JsonProperty("contracts")] public List<ContractDto> Contracts { get; set; } = new List<ContractDto>();
        [JsonProperty("debugMode")] public bool DebugMode { get; set; }
        /// <summary>
        /// Like DailyStateDto.FetchedAt, ignored by the serializer and 0 until code assigns it.
        /// </summary>
        [JsonIgnore] public float FetchedAt { get; set; }
    }

    /// <summary>
    /// A smaller result that carries just the contract id, the location and whether the player
    /// survived.
    /// </summary>
    public class ContractResultDto
    {
        [JsonProperty("contractId")] public string ContractId { get; set; }
        [JsonProperty("location")] public string Location { get; set; }
        [JsonProperty("survived")] public bool Survived { get; set; }
    }

    public class CollectionItemDto
    {
        [JsonProperty("templateId")] public string TemplateId { get; set; }
        /// <summary>
        /// Donated and QuestItem are independent flags on a single template id.
        /// </summary>
        [JsonProperty("donated")] public bool Donated { get; set; }
        [JsonProperty("questItem")] public bool QuestItem { get; set; }
    }

    public class CollectionMilestoneDto
    {
        [JsonProperty("required")] public int Required { get; set; }
        [JsonProperty("gpReward")] public int GpReward { get; set; }
        [JsonProperty("perk")] public string Perk { get; set; }
        [JsonProperty("perkValue")] public double PerkValue { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        /// <summary>
        /// Reached arrives as a flag and is not computed here from Required or any donated count.
        /// </summary>
        [JsonProperty("reached")] public bool Reached { get; set; }
    }

    public class CollectionSetDto
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("gpPerItem")] public int GpPerItem { get; set; }
        /// <summary>
        /// Donated and Total are counts sent beside the Items list; this class does not recount
        /// them from Items.
        /// </summary>
        [JsonProperty("donated")] public int Donated { get; set; }
        [JsonProperty("total")] public int Total { get; set; }
        [JsonProperty("items")] public List<CollectionItemDto> Items { get; set; } = new List<CollectionItemDto>();
        [JsonProperty("milestones")] public List<CollectionMilestoneDto> Milestones { get; set; } = new List<CollectionMilestoneDto>();
    }

    /// <summary>
    /// Available is a public field rather than a property and starts as an empty HashSet, so each
    /// template id is held at most once.
    /// </summary>
    public class CollectionStateDto
    {
        [JsonProperty("enabled")] public bool Enabled { get; set; }
        [JsonProperty("requireFoundInRaid")] public bool RequireFoundInRaid { get; set; }
        [JsonProperty("prestigeGp")] public int PrestigeGp { get; set; }
        [JsonProperty("prestigePieces")] public int PrestigePieces { get; set; }
        [JsonProperty("prestigeSets")] public int PrestigeSets { get; set; }
        [JsonProperty("sets")] public List<CollectionSetDto> Sets { get; set; } = new List<CollectionSetDto>();
        // what you currently have, for the turn-in check; kept out of the JSON.
        [JsonIgnore] public HashSet<string> Available = new HashSet<string>();
    }

    public class RecordDto
    {
        /// <summary>
        /// Every string property here starts as an empty string, so a record whose JSON leaves out
        /// id, unit, location or date still reads as empty text rather than null.
        /// </summary>
        [JsonProperty("id")] public string Id { get; set; } = "";
        [JsonProperty("value")] public double Value { get; set; }
        [JsonProperty("unit")] public string Unit { get; set; } = "";
        /// <summary>
        /// Previous is kept beside Value so both figures arrive together; Value 312 with Previous
        /// 280 stores both numbers, and no difference is stored.
        /// </summary>
        [JsonProperty("previous")] public double Previous { get; set; }
        [JsonProperty("location")] public string Location { get; set; } = "";
        [JsonProperty("dateUtc")] public string DateUtc { get; set; } = "";
        [JsonProperty("beats")] public int Beats { get; set; }
        [JsonProperty("gpEarned")] public int GpEarned { get; set; }
    }

    public class RecordsStateDto
    {
        /// <summary>
        /// These totals come from the response and are not summed from Records here.
        /// </summary>
        [JsonProperty("totalBeats")] public int TotalBeats { get; set; }
        [JsonProperty("totalGpEarned")] public int TotalGpEarned { get; set; }
        [JsonProperty("records")] public List<RecordDto> Records { get; set; } = new List<RecordDto>();
    }

    public class NightMarketExtraDto
    {
        [JsonProperty("templateId")] public string TemplateId { get; set; } = "";
        /// <summary>
        /// Defaults to 1, so an extra whose JSON omits count stands for a single item.
        /// </summary>
        [JsonProperty("count")] public int Count { get; set; } = 1;
    }

    public class NightMarketCardDto
    {
        [JsonProperty("index")] public int Index { get; set; }
        [JsonProperty("revealed")] public bool Revealed { get; set; }
        [JsonProperty("bought")] public bool Bought { get; set; }
        /// <summary>
        /// Nullable, so a card whose response carries no cost reads as null, which keeps an absent
        /// cost apart from a cost of 0.
        /// </summary>
        [JsonProperty("cost")] public int? Cost { get; set; }

        /// <summary>
        /// Apart from Extras, none of these fields has an initializer, so any the response leaves
        /// out stay null or false.
        /// </summary>
        [JsonProperty("entryId")] public string EntryId { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("templateId")] public string TemplateId { get; set; }
        [JsonProperty("tier")] public string Tier { get; set; }
        [JsonProperty("kit")] public bool Kit { get; set; }
        [JsonProperty("mystery")] public bool Mystery { get; set; }
        [JsonProperty("extras")] public List<NightMarketExtraDto> Extras { get; set; } = new List<NightMarketExtraDto>();
    }

    public class NightMarketStateDto
    {
        [JsonProperty("open")] public bool Open { get; set; }
        /// <summary>
        /// Starts as an empty string, so a response without marketId still gives a non-null id.
        /// </summary>
        [JsonProperty("marketId")] public string MarketId { get; set; } = "";
        [JsonProperty("cards")] public List<NightMarketCardDto> Cards { get; set; } = new List<NightMarketCardDto>();
        [JsonProperty("tarcoins")] public int Tarcoins { get; set; }
        /// <summary>
        /// Both countdowns are stored whatever Open says; this class does not pick between them.
        /// </summary>
        [JsonProperty("secondsRemaining")] public double SecondsRemaining { get; set; }
        // when closed: seconds until the next open
        [JsonProperty("secondsUntilOpen")] public double SecondsUntilOpen { get; set; }
        [JsonProperty("scheduleText")] public string ScheduleText { get; set; }
        [JsonProperty("forceOpen")] public bool ForceOpen { get; set; }
    }
}
