/*
 * Describes one weekend modifier read from JSON and sorts it into per-kill or other by its kind
 * string, with per-kill GP and a per-raid kill cap beside it.
 */
using Newtonsoft.Json;

namespace WeekendDropsUI.Models
{
    public class WeekendModifierDto
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("kind")] public string Kind { get; set; }

        /// <summary>
        /// True only for these six exact, case-sensitive Kind values; any other kind, including
        /// null, gives false.
        /// </summary>
        [JsonIgnore]
        public bool IsPerKill => Kind == "WeaponClass" || Kind == "HeadshotKill" || Kind == "MeleeKill"
            || Kind == "GrenadeKill" || Kind == "SuppressedKill" || Kind == "LongRangeKill";

        [JsonProperty("weapClass")] public string WeapClass { get; set; }
        [JsonProperty("multiplier")] public double Multiplier { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("gpPerKill")] public int GpPerKill { get; set; }
        [JsonProperty("maxKillsPerRaid")] public int MaxKillsPerRaid { get; set; }
    }
}
