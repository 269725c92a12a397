// Stand-in for the server-side Weekend Drops mod: the typed in-memory state, loaded from state.json.
// Property names serialize camelCase, matching the client's DTOs; sections that the client reads as a
// whole (weekly, daily, contracts, collection, records) have the client's shape, plus a few server-only
// settings the client ignores.
using System.Collections.Generic;

namespace WeekendDrops.Server
{
    public class ServerState
    {
        public Player Player { get; set; } = new Player();
        public WeeklyState Weekly { get; set; } = new WeeklyState();
        public RerollState Reroll { get; set; } = new RerollState();
        public DailyState Daily { get; set; } = new DailyState();
        public ContractsState Contracts { get; set; } = new ContractsState();
        public CollectionState Collection { get; set; } = new CollectionState();
        public NightMarketState NightMarket { get; set; } = new NightMarketState();
        public RecordsState Records { get; set; } = new RecordsState();
        public List<Friend> Friends { get; set; } = new List<Friend>();
        public ClientFlags ClientFlags { get; set; } = new ClientFlags();
        // Server-only, as SPT's bot settings: the percent of a role's generated bots made as PMCs instead.
        public Dictionary<string, int> PmcConversionPercent { get; set; } = new Dictionary<string, int>();

        // Replacement material for rerolls, so a reroll hands out a different challenge or card.
        public List<Challenge> ChallengePool { get; set; } = new List<Challenge>();
        public List<DailyChallenge> DailyPool { get; set; } = new List<DailyChallenge>();
        public List<MarketCard> MarketPool { get; set; } = new List<MarketCard>();

        // Counter for the ids of rerolled challenges and dealt markets, so each new one is unique.
        public int Serial { get; set; }
    }

    public class Player
    {
        public string Id { get; set; } = "";
        public string Nickname { get; set; } = "";
        public int GpEarnedWeekend { get; set; }
    }

    public class Friend
    {
        public string Id { get; set; } = "";
        public string Nickname { get; set; } = "";
        public int GpBalance { get; set; }
        public int GpEarnedWeekend { get; set; }
        public int WeeklyDone { get; set; }
        public int WeeklyTotal { get; set; }
    }

    public class ClientFlags
    {
        public bool ScavChallengesDisabled { get; set; }
        public bool LootNetActive { get; set; }
    }

    public class Challenge
    {
        public string Id { get; set; } = "";
        public string Type { get; set; } = "";
        public string Description { get; set; } = "";
        public int Current { get; set; }
        public int Target { get; set; }
        public bool Completed { get; set; }
        public int Difficulty { get; set; }
        public int MinDistanceMeters { get; set; }
        public string TargetWeaponClass { get; set; }
        public string TargetBoss { get; set; }
    }

    public class DailyChallenge : Challenge
    {
        public int GpReward { get; set; }
        public bool RewardClaimed { get; set; }
    }

    public class Modifier
    {
        public string Id { get; set; }
        public string Kind { get; set; }
        public string WeapClass { get; set; }
        public double Multiplier { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int GpPerKill { get; set; }
        public int MaxKillsPerRaid { get; set; }
    }

    public class Gift
    {
        public string FromNickname { get; set; } = "";
        public int Amount { get; set; }
    }

    public class WeeklyState
    {
        public string WeekendId { get; set; } = "";
        public bool IsWeekendActive { get; set; }
        public double TimeRemainingSeconds { get; set; }
        public string ScheduleText { get; set; }
        public List<Challenge> Challenges { get; set; } = new List<Challenge>();
        public List<int> TierThresholds { get; set; } = new List<int>();
        public List<int> ClaimedTiers { get; set; } = new List<int>();
        public List<long> TierGpRewards { get; set; } = new List<long>();
        public int GpCoins { get; set; }
        // The Night Market currency; the market reply shows the same balance.
        public int Tarcoins { get; set; }
        public int TarcoinRate { get; set; }
        public Modifier Modifier { get; set; }
        public List<Gift> PendingGifts { get; set; } = new List<Gift>();
        // Gates the debug route as well as the panel's debug row.
        public bool DebugMode { get; set; }
    }

    // One reroll allowance shared by weekly and daily challenges, so both replies agree.
    public class RerollState
    {
        public bool Enabled { get; set; }
        public int Cost { get; set; }
        public int Used { get; set; }
        // 0 or less means unlimited, as the client shows it.
        public int Max { get; set; }
    }

    public class ShopContent
    {
        public string TemplateId { get; set; } = "";
        public int Count { get; set; }
    }

    public class ShopItem
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public int GpCost { get; set; }
        public int Stock { get; set; }
        public string TemplateId { get; set; } = "";
        public double RestockSeconds { get; set; }
        public bool Trophy { get; set; }
        public List<ShopContent> Contents { get; set; } = new List<ShopContent>();
        public List<ShopContent> BarterCost { get; set; } = new List<ShopContent>();
    }

    public class DailyState
    {
        public List<DailyChallenge> Challenges { get; set; } = new List<DailyChallenge>();
        public double NextResetSeconds { get; set; }
        public double GlobalRestockSeconds { get; set; }
        public int DailyBonusGp { get; set; }
        public bool DailyBonusClaimed { get; set; }
        public List<ShopItem> ShopItems { get; set; } = new List<ShopItem>();
    }

    public class Post
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
    }

    public class Contract
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public string Map { get; set; } = "";
        public string ObjectiveText { get; set; }
        public string Flavor { get; set; }
        public string Zone { get; set; }
        public int ObjectiveCount { get; set; }
        public List<string> ObjectiveRoles { get; set; } = new List<string>();
        public int GpReward { get; set; }
        public string Dialog { get; set; }
        public string DialogSpeaker { get; set; }
        public bool TriggerAirdrop { get; set; }
        public float AirdropX { get; set; }
        public float AirdropY { get; set; }
        public float AirdropZ { get; set; }
        public List<Post> HideoutPosts { get; set; } = new List<Post>();
        // Server-only: where the contract's bots spawn on its map.
        public Post Spawn { get; set; } = new Post();
        public bool Active { get; set; }
        // Sealed = done for this board: paid out, cannot be taken again until the board resets.
        public bool Sealed { get; set; }
        public double CooldownSeconds { get; set; }
    }

    public class ContractsState
    {
        public string ActiveContractId { get; set; } = "";
        public bool PickAvailable { get; set; }
        public double NextRefreshSeconds { get; set; }
        public List<Contract> Contracts { get; set; } = new List<Contract>();
        // Debug board: accept skips the cooldown and pick limits and may switch contracts.
        public bool DebugMode { get; set; }
        // Server-only: how long an abandoned contract stays unavailable.
        public double AbandonCooldownSeconds { get; set; }
    }

    public class CollectionItem
    {
        public string TemplateId { get; set; } = "";
        public bool Donated { get; set; }
        public bool QuestItem { get; set; }
    }

    public class Milestone
    {
        public int Required { get; set; }
        public int GpReward { get; set; }
        public string Perk { get; set; }
        public double PerkValue { get; set; }
        public string Description { get; set; }
        public bool Reached { get; set; }
    }

    public class CollectionSet
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public int GpPerItem { get; set; }
        public int Donated { get; set; }
        public int Total { get; set; }
        public List<CollectionItem> Items { get; set; } = new List<CollectionItem>();
        public List<Milestone> Milestones { get; set; } = new List<Milestone>();
    }

    public class CollectionState
    {
        public bool Enabled { get; set; }
        public bool RequireFoundInRaid { get; set; }
        // A payout waiting for the next GET collection, which reports it once and clears it.
        public int PrestigeGp { get; set; }
        public int PrestigePieces { get; set; }
        public int PrestigeSets { get; set; }
        // Server-only: the prestige bonus per piece of a set that has just been completed.
        public int PrestigeGpPerPiece { get; set; }
        public List<CollectionSet> Sets { get; set; } = new List<CollectionSet>();
    }

    public class Record
    {
        public string Id { get; set; } = "";
        public double Value { get; set; }
        public string Unit { get; set; } = "";
        public double Previous { get; set; }
        public string Location { get; set; } = "";
        public string DateUtc { get; set; } = "";
        public int Beats { get; set; }
        public int GpEarned { get; set; }
    }

    public class RecordsState
    {
        public int TotalBeats { get; set; }
        public int TotalGpEarned { get; set; }
        public List<Record> Records { get; set; } = new List<Record>();
        // Server-only: GP paid for each record beaten, and the running count of survived raids.
        public int GpPerBeat { get; set; }
        public int CurrentExtractStreak { get; set; }
    }

    public class MarketExtra
    {
        public string TemplateId { get; set; } = "";
        public int Count { get; set; } = 1;
    }

    public class MarketCard
    {
        public int Index { get; set; }
        public bool Revealed { get; set; }
        public bool Bought { get; set; }
        public int? Cost { get; set; }
        public string EntryId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string TemplateId { get; set; }
        public string Tier { get; set; }
        public bool Kit { get; set; }
        public bool Mystery { get; set; }
        public List<MarketExtra> Extras { get; set; } = new List<MarketExtra>();
    }

    public class NightMarketState
    {
        public bool Open { get; set; }
        public string MarketId { get; set; } = "";
        public List<MarketCard> Cards { get; set; } = new List<MarketCard>();
        public double SecondsRemaining { get; set; }
        public double SecondsUntilOpen { get; set; }
        public string ScheduleText { get; set; }
        public bool ForceOpen { get; set; }
    }

    // What the client's raid-end report carries (its RaidResultDto), as far as the server reads it.
    public class RaidReport
    {
        public string RaidId { get; set; }
        public int ScavKills { get; set; }
        public int PmcKills { get; set; }
        public int BossKills { get; set; }
        public int CultistKills { get; set; }
        public int PriestKills { get; set; }
        public int RaiderKills { get; set; }
        public int RogueKills { get; set; }
        public int MeleeKills { get; set; }
        public int Headshots { get; set; }
        public int GrenadeKills { get; set; }
        public int LegKills { get; set; }
        public int ArmKills { get; set; }
        public int StomachKills { get; set; }
        public int SuppressedKills { get; set; }
        public int OpticKills { get; set; }
        public int IronSightKills { get; set; }
        public Dictionary<string, int> WeaponClassKills { get; set; } = new Dictionary<string, int>();
        // Kills with the weekend modifier's weapon class.
        public int ModifierKills { get; set; }
        public int LootValue { get; set; }
        public bool Survived { get; set; }
        public List<int> KillDistances { get; set; } = new List<int>();
        public int LongestKill { get; set; }
        public string Location { get; set; } = "";
        public List<string> BossRoles { get; set; } = new List<string>();
        public bool IsScavRaid { get; set; }
    }
}
