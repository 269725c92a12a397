/*
 * Defines the shapes that Newtonsoft.Json maps from camelCase JSON keys for received gifts, the
 * friends list, the squad table, daily challenges and shop listings. Container types start their
 * lists empty, so a response without that key still gives a list with zero entries instead of
 * null. Shop items nest ShopContentDto twice, once for what a listing hands over and once for what
 * a barter costs, and a non-empty cost list switches the listing from GP pricing to barter.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace WeekendDropsUI.Models
{
    public class ReceivedGiftDto
    {
        [JsonProperty("fromNickname")] public string FromNickname { get; set; }
        [JsonProperty("amount")] public int Amount { get; set; }
    }

    public class GiftFriendDto
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("nickname")] public string Nickname { get; set; }
    }

    public class FriendsStateDto
    {
        [JsonProperty("friends")] public List<GiftFriendDto> Friends { get; set; } = new List<GiftFriendDto>();
    }

    public class SquadRowDto
    {
        [JsonProperty("nickname")] public string Nickname { get; set; }
        [JsonProperty("gpBalance")] public int GpBalance { get; set; }
        [JsonProperty("gpEarnedWeekend")] public int GpEarnedWeekend { get; set; }
        /// <summary>
        /// WeeklyDone and WeeklyTotal arrive as two separate counts, for example 2 and 5 for two of
        /// five, and no ratio is worked out from them here.
        /// </summary>
        [JsonProperty("weeklyDone")] public int WeeklyDone { get; set; }
        [JsonProperty("weeklyTotal")] public int WeeklyTotal { get; set; }
        /// <summary>
        /// Set per row by the response, so this class does not choose which row is the player's
        /// own.
        /// </summary>
        [JsonProperty("isYou")] public bool IsYou { get; set; }
    }

    public class SquadStateDto
    {
        [JsonProperty("rows")] public List<SquadRowDto> Rows { get; set; } = new List<SquadRowDto>();
    }

    public class DailyChallengeDto : IChallengeProgress
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("type")] public string Type { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("current")] public int Current { get; set; }
        [JsonProperty("target")] public int Target { get; set; }
        [JsonProperty("completed")] public bool Completed { get; set; }
        [JsonProperty("gpReward")] public int GpReward { get; set; }
        /// <summary>
        /// GpReward is the amount offered, and RewardClaimed is a separate flag from Completed, so
        /// a challenge can be stored as completed but not yet claimed.
        /// </summary>
        [JsonProperty("rewardClaimed")] public bool RewardClaimed { get; set; }
        [JsonProperty("minDistanceMeters")] public int MinDistanceMeters { get; set; }
        [JsonProperty("targetWeaponClass")] public string TargetWeaponClass { get; set; }
        [JsonProperty("targetBoss")] public string TargetBoss { get; set; }

        /// <summary>
        /// Uses the same guard as ChallengeDto.Progress: a Target of 0 or less yields 0, and 6 of 8
        /// yields 0.75.
        /// </summary>
        public float Progress => Target > 0 ? (float)Current / Target : 0;
    }

    public class ShopItemDto
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("gpCost")] public int GpCost { get; set; }
        [JsonProperty("stock")] public int Stock { get; set; }
        [JsonProperty("templateId")] public string TemplateId { get; set; }

        // A non-empty barterCost list marks a barter listing; otherwise the cost is in GP.
        [JsonIgnore] public bool IsBarter => BarterCost != null && BarterCost.Count > 0;
        /// <summary>
        /// Seconds as sent in the response; nothing in this class counts it down.
        /// </summary>
        [JsonProperty("restockSeconds")] public double RestockSeconds { get; set; }
        [JsonProperty("trophy")] public bool Trophy { get; set; }
        [JsonProperty("contents")] public List<ShopContentDto> Contents { get; set; } = new List<ShopContentDto>();
        /// <summary>
        /// Each entry pairs a template id with a count; IsBarter reads only this list, so leaving
        /// it empty keeps the listing priced in GpCost.
        /// </summary>
        [JsonProperty("barterCost")] public List<ShopContentDto> BarterCost { get; set; } = new List<ShopContentDto>();
    }

    public class ShopContentDto
    {
        [JsonProperty("templateId")] public string TemplateId { get; set; }
        [JsonProperty("count")] public int Count { get; set; }
    }

}
