/*
 * Holds one snapshot of the weekend state as Newtonsoft.Json maps it to and from JSON. Each
 * property is bound to the camelCase key named in its JsonProperty attribute, so renaming a C#
 * property does not change the JSON key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace WeekendDropsUI.Models
{
    public class WeekendStateDto
    {
        [JsonProperty("weekendId")] public string WeekendId { get; set; }
        [JsonProperty("isWeekendActive")] public bool IsWeekendActive { get; set; }
        [JsonProperty("timeRemainingSeconds")] public double TimeRemainingSeconds { get; set; }
        [JsonProperty("scheduleText")] public string ScheduleText { get; set; }
        /// <summary>
        /// The list properties start as empty lists, so a key missing from the JSON leaves an empty
        /// list instead of null.
        /// </summary>
        [JsonProperty("challenges")] public List<ChallengeDto> Challenges { get; set; } = new List<ChallengeDto>();
        [JsonProperty("tierThresholds")] public List<int> TierThresholds { get; set; } = new List<int>();
        [JsonProperty("claimedTiers")] public List<int> ClaimedTiers { get; set; } = new List<int>();
        [JsonProperty("tierGpRewards")] public List<long> TierGpRewards { get; set; } = new List<long>();
        [JsonProperty("gpCoins")] public int GpCoins { get; set; }
        [JsonProperty("tarcoins")] public int Tarcoins { get; set; }
        [JsonProperty("tarcoinRate")] public int TarcoinRate { get; set; }
        [JsonProperty("modifier")] public WeekendModifierDto Modifier { get; set; }
        [JsonProperty("pendingGifts")] public List<ReceivedGiftDto> PendingGifts { get; set; } = new List<ReceivedGiftDto>();
        [JsonProperty("rerollEnabled")] public bool RerollEnabled { get; set; }
        [JsonProperty("rerollAvailable")] public bool RerollAvailable { get; set; }
        [JsonProperty("rerollCost")] public int RerollCost { get; set; }
        [JsonProperty("rerollsUsed")] public int RerollsUsed { get; set; }
        [JsonProperty("rerollsMax")] public int RerollsMax { get; set; }
        [JsonProperty("debugMode")] public bool DebugMode { get; set; }
        /// <summary>
        /// JsonIgnore keeps this out of the JSON in both directions; it holds only what code sets
        /// after a read.
        /// </summary>
        [JsonIgnore] public float FetchedAt { get; set; }
    }
}
