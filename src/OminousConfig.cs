/*
 * Holds the mod's JSON settings in a static Data object that is read from and written to a file
 * beside the plugin assembly, with a tracks folder resolved the same way. Load creates the tracks
 * folder and replaces Data with the deserialized file when it parses to a non-null object.
 * Otherwise it builds the built-in creature list and writes it back out. The plugin's Awake calls
 * Load, and FindEntry and GetAllReferencedTracks then read whatever Data.Creatures currently
 * holds. InferTierForCreature does not touch Data and maps a biome or prefab name to a tier from 1
 * to 6.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Logger = Jotunn.Logger;

namespace Ominous
{
    /// <summary>
    /// Loads and persists the Ominous config.
    ///
    /// Layout next to the plugin dll:
    ///     ominous_config.json
    ///     tracks/              (audio tracks, filenames only; paths come from config)
    ///
    /// The plugin DLL folder is resolved via Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location).
    /// </summary>
    public static class OminousConfig
    {
        /// <summary>
        /// Starts as an empty settings object so reads before Load never see null. Load and
        /// CreateDefaults replace the whole instance rather than editing it, so a caller holding
        /// the old reference keeps the old values.
        /// </summary>
        public static OminousConfigData Data { get; private set; } = new OminousConfigData();

        /// <summary>
        /// Path caches filled on first access by the properties below; an empty string counts as
        /// unset, so each is computed again until it holds a value.
        /// </summary>
        private static string s_pluginDir;
        private static string s_configPath;
        private static string s_tracksDir;

        /// <summary>Directory the plugin DLL lives in.</summary>
        public static string PluginDir
        {
            get
            {
                if (string.IsNullOrEmpty(s_pluginDir))
                {
                    // GetDirectoryName returns null for a root path or null input, and "." (the
                    // working directory) is used then.
                    s_pluginDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? ".";
                }
                return s_pluginDir;
            }
        }

        public static string ConfigPath
        {
            get
            {
                if (string.IsNullOrEmpty(s_configPath)) s_configPath = Path.Combine(PluginDir, "ominous_config.json");
                return s_configPath;
            }
        }

        public static string TracksDir
        {
            get
            {
                if (string.IsNullOrEmpty(s_tracksDir)) s_tracksDir = Path.Combine(PluginDir, "tracks");
                return s_tracksDir;
            }
        }

        /// <summary>Load from disk, or generate the default config if missing/corrupt.</summary>
        public static void Load()
        {
            // Any exception here, from creating the tracks folder, reading the file or malformed
            // JSON, lands in the catch and falls through to defaults.
            try
            {
                // The folder is created even when a config already exists, so a fresh install has
                // it ready for dropped-in clips.
                if (!Directory.Exists(TracksDir))
                {
                    Directory.CreateDirectory(TracksDir);
                }

                if (File.Exists(ConfigPath))
                {
                    string json = File.ReadAllText(ConfigPath);
                    var loaded = JsonConvert.DeserializeObject<OminousConfigData>(json);
                    // An empty file or one holding only null deserializes to null, which is
                    // handled like a missing file.
                    if (loaded != null)
                    {
                        Data = loaded;
                        Logger.LogInfo($"[Ominous] Loaded config with {Data.Creatures.Count} creature entries.");
                        // Returning here skips the Save below, so a file that loaded is not
                        // rewritten.
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogWarning("[Ominous] Failed to read config file, generating defaults: " + e.Message);
            }

            // Reached when the file is missing, parses to null or threw; the defaults are then
            // written over whatever file was there, so a corrupt config is replaced, not kept.
            CreateDefaults();
            Save();
        }

        /// <summary>Persist Data to the JSON file.</summary>
        public static void Save()
        {
            try
            {
                // Indented output keeps the file hand-editable; serialization or write errors are
                // only logged and never reach the caller, and Data is left as it was.
                string json = JsonConvert.SerializeObject(Data, Formatting.Indented);
                File.WriteAllText(ConfigPath, json);
                Logger.LogInfo("[Ominous] Config saved successfully.");
            }
            catch (Exception e)
            {
                Logger.LogError("[Ominous] Failed to save config: " + e.Message);
            }
        }

        /// <summary>
        /// Populate the default hierarchical biome guardian entries.
        /// </summary>
        public static void CreateDefaults()
        {
            // Replaces Data wholesale with one entry per prefab; the last two constructor
            // arguments are the biome and tier, matching each tier heading.
            Data = new OminousConfigData
            {
                Enabled = true,
                RequireEquippedItem = true,
                EnableBeaconLight = true,
                BeaconLightRange = 14.0f,
                BeaconBaseIntensity = 1.2f,
                PingOnPerimeterEnter = true,
                MasterVolume = 1.0f,
                DuckingStrength = 0.85f,
                PitchScaling = true,
                FadeInSpeed = 0.60f,
                FadeOutSpeed = 0.35f,
                ScanInterval = 0.25f,
                WebPort = 8788,
                Creatures = new List<CreatureOminousEntry>
                {
                    // Tier 1: Meadows & Black Forest
                    new CreatureOminousEntry("Troll", "troll_jaws.wav", 60f, 18f, 0.85f, 10, "BlackForest", 1),
                    new CreatureOminousEntry("Greydwarf_Elite", "wolf_stalker.wav", 45f, 15f, 0.80f, 7, "BlackForest", 1),
                    new CreatureOminousEntry("Skeleton", "wraith_spectral.wav", 40f, 14f, 0.75f, 6, "BlackForest", 1),

                    // Tier 2: Swamp & Ocean
                    new CreatureOminousEntry("Wraith", "wraith_spectral.wav", 55f, 20f, 0.85f, 9, "Swamp", 2),
                    new CreatureOminousEntry("Abomination", "troll_jaws.wav", 55f, 18f, 0.85f, 9, "Swamp", 2),
                    new CreatureOminousEntry("Serpent", "serpent_abyss.wav", 75f, 25f, 0.90f, 10, "Ocean", 2),
                    new CreatureOminousEntry("Draugr_Elite", "troll_jaws.wav", 45f, 15f, 0.80f, 8, "Swamp", 2),

                    // Tier 3: Mountains
                    new CreatureOminousEntry("Wolf", "wolf_stalker.wav", 50f, 15f, 0.80f, 8, "Mountain", 3),
                    new CreatureOminousEntry("Fenring", "wolf_stalker.wav", 50f, 16f, 0.85f, 9, "Mountain", 3),
                    new CreatureOminousEntry("StoneGolem", "troll_jaws.wav", 55f, 18f, 0.85f, 9, "Mountain", 3),

                    // Tier 4: Plains
                    new CreatureOminousEntry("Deathsquito", "wolf_stalker.wav", 45f, 12f, 0.85f, 9, "Plains", 4),
                    new CreatureOminousEntry("Lox", "troll_jaws.wav", 55f, 18f, 0.80f, 7, "Plains", 4),
                    new CreatureOminousEntry("GoblinBrute", "troll_jaws.wav", 50f, 16f, 0.85f, 9, "Plains", 4),

                    // Tier 5: Mistlands
                    new CreatureOminousEntry("Gjall", "wraith_spectral.wav", 70f, 25f, 0.90f, 10, "Mistlands", 5),
                    new CreatureOminousEntry("Seeker", "wolf_stalker.wav", 45f, 15f, 0.80f, 8, "Mistlands", 5),
                    new CreatureOminousEntry("SeekerSoldier", "troll_jaws.wav", 55f, 18f, 0.85f, 9, "Mistlands", 5),

                    // Tier 6: Ashlands & Deep North
                    new CreatureOminousEntry("Morgen", "troll_jaws.wav", 60f, 20f, 0.90f, 10, "Ashlands", 6),
                    new CreatureOminousEntry("FallenValkyrie", "wraith_spectral.wav", 65f, 22f, 0.90f, 9, "Ashlands", 6),
                    new CreatureOminousEntry("Asksvin", "wolf_stalker.wav", 50f, 16f, 0.85f, 8, "Ashlands", 6)
                }
            };
        }

        /// <summary>
        /// Helper to determine the hierarchical guardian tier from biome / prefab names.
        /// </summary>
        public static int InferTierForCreature(string prefabName, string biome)
        {
            // A recognised biome decides the tier at once; an unknown or empty biome falls through
            // to substring matching on the prefab name.
            if (!string.IsNullOrEmpty(biome))
            {
                // Lower-casing makes the biome match case-insensitive, so "BlackForest" and
                // "blackforest" both give 1, and both "mountain" and "mountains" give 3.
                switch (biome.ToLowerInvariant())
                {
                    case "meadows":
                    case "blackforest": return 1;
                    case "swamp":
                    case "ocean": return 2;
                    case "mountain":
                    case "mountains": return 3;
                    case "plains": return 4;
                    case "mistlands": return 5;
                    case "ashlands":
                    case "deepnorth": return 6;
                }
            }

            // Checks run from tier 1 upward and the first hit wins, so a name containing words
            // from two tiers gets the lower one, e.g. "Troll_Wraith" gives 1.
            string n = (prefabName ?? "").ToLowerInvariant();
            if (n.Contains("troll") || n.Contains("greydwarf") || n.Contains("skeleton") || n.Contains("ghost"))
            {
                return 1;
            }
            if (n.Contains("wraith") || n.Contains("abomination") || n.Contains("draugr") || n.Contains("leech") || n.Contains("serpent") || n.Contains("blob"))
            {
                return 2;
            }
            if (n.Contains("wolf") || n.Contains("drake") || n.Contains("fenring") || n.Contains("golem") || n.Contains("bat"))
            {
                return 3;
            }
            if (n.Contains("lox") || n.Contains("mosquito") || n.Contains("deathsquito") || n.Contains("goblin") || n.Contains("growth"))
            {
                return 4;
            }
            if (n.Contains("gjall") || n.Contains("seeker") || n.Contains("tick") || n.Contains("dvergr"))
            {
                return 5;
            }
            if (n.Contains("morgen") || n.Contains("valkyrie") || n.Contains("asksvin") || n.Contains("bonemaw") || n.Contains("charred"))
            {
                return 6;
            }

            // Names matching nothing, including null or empty ones with no known biome, default to
            // tier 1.
            return 1;
        }

        /// <summary>
        /// Resolve an entry by prefab name (used by the monster tracker).
        /// </summary>
        public static CreatureOminousEntry FindEntry(string prefabName)
        {
            // Returns null, not an exception, for an empty name or missing Data or list.
            if (string.IsNullOrEmpty(prefabName) || Data == null || Data.Creatures == null) return null;
            for (int i = 0; i < Data.Creatures.Count; i++)
            {
                CreatureOminousEntry e = Data.Creatures[i];
                // Disabled entries are skipped, so with a prefab listed twice the first enabled
                // entry wins; a disabled "Troll" followed by an enabled one returns the second.
                if (!e.Enabled) continue;
                if (string.Equals(e.Prefab, prefabName, StringComparison.OrdinalIgnoreCase))
                {
                    return e;
                }
            }
            return null;
        }

        public static IEnumerable<string> GetAllReferencedTracks()
        {
            // Case-insensitive and trimmed, so a file named by several creatures, or written as
            // "Troll_Jaws.wav ", appears once; the 19 default entries collapse to 4 tracks.
            // Disabled entries still count.
            var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (Data != null && Data.Creatures != null)
            {
                foreach (var e in Data.Creatures)
                {
                    if (!string.IsNullOrEmpty(e.Track)) set.Add(e.Track.Trim());
                }
            }
            return set;
        }
    }
}
