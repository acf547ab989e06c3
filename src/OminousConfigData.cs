/*
 * These are plain data classes that JsonConvert fills from the config JSON and writes back to it.
 * They hold the global switches, the beacon, audio and scan settings, and a list of per-creature
 * entries that the tracker matches by prefab name.
 */
using System.Collections.Generic;

namespace Ominous
{
    /// <summary>The whole config as ominous_config.json holds it.</summary>
    public class OminousConfigData
    {
        public bool Enabled { get; set; }
        public bool RequireEquippedItem { get; set; }
        public bool EnableBeaconLight { get; set; }
        public float BeaconLightRange { get; set; }
        public float BeaconBaseIntensity { get; set; }
        public bool PingOnPerimeterEnter { get; set; }
        public float MasterVolume { get; set; }
        public float DuckingStrength { get; set; }
        public bool PitchScaling { get; set; }
        public float FadeInSpeed { get; set; }
        public float FadeOutSpeed { get; set; }
        public float ScanInterval { get; set; }
        public int WebPort { get; set; }
        /// <summary>
        /// Starts as an empty list, so an OminousConfigData built in code has no creatures until
        /// entries are added.
        /// </summary>
        public List<CreatureOminousEntry> Creatures { get; set; } = new List<CreatureOminousEntry>();
    }

    /// <summary>A creature whose track plays as it closes in: heard from MaxDistance, at full strength
    /// inside MinDistance, for a sounder attuned to its biome or tier.</summary>
    public class CreatureOminousEntry
    {
        public string Prefab { get; set; }
        public string Track { get; set; }
        public float MaxDistance { get; set; }
        public float MinDistance { get; set; }
        public float Volume { get; set; }
        public int Priority { get; set; }
        public string Biome { get; set; }
        /// <summary>
        /// When a posted config is saved through the web editor, a Tier of 0 or less is replaced by
        /// an inferred tier.
        /// </summary>
        public int Tier { get; set; }
        /// <summary>
        /// Defaults to true, so JSON that leaves out Enabled yields an enabled entry; neither
        /// constructor changes it.
        /// </summary>
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// JsonConvert uses this empty constructor when reading the config.
        /// </summary>
        public CreatureOminousEntry() { }

        public CreatureOminousEntry(string prefab, string track, float maxDistance, float minDistance, float volume, int priority, string biome, int tier)
        {
            Prefab = prefab;
            Track = track;
            MaxDistance = maxDistance;
            MinDistance = minDistance;
            Volume = volume;
            Priority = priority;
            Biome = biome;
            Tier = tier;
        }
    }
}
