/*
 * Holds one challenge as read by Newtonsoft.Json from camelCase keys, with the same progress and
 * targeting fields as DailyChallengeDto but a difficulty value where that class has reward fields.
 */
using Newtonsoft.Json;

namespace WeekendDropsUI.Models
{
    public class ChallengeDto : IChallengeProgress
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("type")] public string Type { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("current")] public int Current { get; set; }
        [JsonProperty("target")] public int Target { get; set; }
        [JsonProperty("completed")] public bool Completed { get; set; }
        [JsonProperty("difficulty")] public int Difficulty { get; set; }
        [JsonProperty("minDistanceMeters")] public int MinDistanceMeters { get; set; }
        [JsonProperty("targetWeaponClass")] public string TargetWeaponClass { get; set; }
        [JsonProperty("targetBoss")] public string TargetBoss { get; set; }

        /// <summary>
        /// A Target of 0 or less returns 0, so there is no division by zero; otherwise 3 of 4 gives
        /// 0.75.
        /// </summary>
        public float Progress => Target > 0 ? (float)Current / Target : 0;
    }
}
