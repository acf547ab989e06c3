/*
 * Serves as the BepInEx entry point that wires the mod together at startup and holds the shared
 * audio clip library. Awake binds three BepInEx settings, loads the JSON config and overrides its
 * Enabled flag, applies every Harmony patch in the assembly and registers the item. It then builds
 * a persistent object carrying the audio, beacon and tracker components, loads clips, and starts
 * the localhost web editor when enabled. Actions posted through RunOnMainThread from any thread
 * are queued and run in Update on Unity's main thread.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Reflection;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Ominous
{
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    [BepInDependency("com.jotunn.jotunn", BepInDependency.DependencyFlags.HardDependency)]
    public class OminousPlugin : BaseUnityPlugin
    {
        public const string ModGUID = "com.elvotia.ominous";
        public const string ModName = "Ominous";
        public const string ModVersion = "1.0.0";

        public static OminousPlugin Instance { get; private set; }
        /// <summary>
        /// Created with the type, so it already exists when Awake calls ReloadTracks.
        /// </summary>
        public static ClipLibrary Library { get; private set; } = new ClipLibrary();

        private Harmony m_harmony;
        private OminousWebGui m_webGui;
        /// <summary>
        /// Lets other threads enqueue while Update dequeues on the main thread, with no extra
        /// locking.
        /// </summary>
        private readonly ConcurrentQueue<Action> m_mainThreadQueue = new ConcurrentQueue<Action>();

        private ConfigEntry<bool> m_cfgEnabled;
        private ConfigEntry<int> m_cfgWebPort;
        private ConfigEntry<bool> m_cfgEnableWebGui;

        private void Awake()
        {
            Instance = this;

            // -- Load configuration from BepInEx/config/com.elvotia.ominous.cfg --------------
            m_cfgEnabled = Config.Bind("General", "Enabled", true, "Enable or disable Ominous proximity music system.");
            m_cfgEnableWebGui = Config.Bind("General", "EnableWebGui", true, "Enable the localhost web management dashboard.");
            m_cfgWebPort = Config.Bind("General", "WebPort", 8788, "Localhost port for the web editor (default 8788).");

            OminousConfig.Load();
            // The BepInEx setting overrides the JSON file's Enabled value in memory only; the file
            // keeps its own value until the next Save.
            OminousConfig.Data.Enabled = m_cfgEnabled.Value;

            // Apply Harmony patches for ItemDrop.GetTooltip (Biome Attunements)
            m_harmony = new Harmony(ModGUID);
            // Applies every [HarmonyPatch] class in this assembly, including the tooltip postfix;
            // OnDestroy removes them by the same ModGUID id.
            m_harmony.PatchAll(Assembly.GetExecutingAssembly());
            Jotunn.Logger.LogInfo("[Ominous] Harmony patches applied.");

            // Initialize Utility Item and Localization
            OminousItem.Init();

            // Create and initialize dynamic core managers
            GameObject core = new GameObject("[Ominous_Core]");
            // Survives scene loads, so the three components added below last for the session
            // rather than one scene.
            DontDestroyOnLoad(core);

            core.AddComponent<OminousAudio>();
            core.AddComponent<OminousBeacon>();
            core.AddComponent<OminousTracker>();

            // Load tracks
            ReloadTracks();

            // Initialize Web GUI on localhost if enabled
            if (m_cfgEnableWebGui.Value)
            {
                // The port comes from the BepInEx entry; zero or negative values fall back to
                // 8788.
                int port = m_cfgWebPort.Value > 0 ? m_cfgWebPort.Value : 8788;
                m_webGui = new OminousWebGui(this, port);
                m_webGui.Start();
            }

            Jotunn.Logger.LogInfo("[Ominous] Ominous v" + ModVersion + " initialized successfully.");
        }

        private void Update()
        {
            // Drain main-thread actions dispatched by Web GUI
            while (m_mainThreadQueue.TryDequeue(out Action action))
            {
                try
                {
                    action?.Invoke();
                }
                catch (Exception e)
                {
                    Jotunn.Logger.LogError($"[Ominous] Main thread action error: {e}");
                }
            }
        }

        private void OnDestroy()
        {
            m_webGui?.Stop();
            m_harmony?.UnpatchAll(ModGUID);
            Library?.Reset();
        }

        /// <summary>Reload all audio tracks referenced in config.</summary>
        public void ReloadTracks()
        {
            // Gathers clip file names from config and from .wav or .mp3 files in the tracks
            // folder, deduplicated case-insensitively, so a referenced file found on disk loads
            // once.
            var allClipNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var path in OminousConfig.GetAllReferencedTracks())
            {
                allClipNames.Add(path);
            }

            // Auto-discover any clips dropped into the tracks folder that no
            // entry references and load them too.
            try
            {
                if (Directory.Exists(OminousConfig.TracksDir))
                {
                    foreach (var fp in Directory.GetFiles(OminousConfig.TracksDir))
                    {
                        // Lower-cased extension, so "Boom.WAV" is picked up; only the bare file
                        // name is kept, matching how config entries name tracks.
                        string ext = Path.GetExtension(fp).ToLowerInvariant();
                        if (ext == ".wav" || ext == ".mp3")
                            allClipNames.Add(Path.GetFileName(fp));
                    }
                }
            }
            catch (Exception e) { Jotunn.Logger.LogWarning("[Ominous] Error discovering tracks: " + e.Message); }

            Jotunn.Logger.LogInfo($"[Ominous] Loading {allClipNames.Count} audio track(s)...");
            // The coroutine finishes over later frames, so the Loaded and Failed counts are only
            // final inside this callback.
            StartCoroutine(Library.LoadAll(allClipNames, OminousConfig.TracksDir, () =>
            {
                Jotunn.Logger.LogInfo($"[Ominous] Loaded {Library.Loaded} track(s) ({Library.Failed} failed).");
            }));
        }

        /// <summary>Helper used by Web GUI to queue an action to run on the main thread.</summary>
        public void RunOnMainThread(Action action)
        {
            if (action == null) return;
            // Can be called from any thread; the action runs on the next Update, and null is
            // ignored.
            m_mainThreadQueue.Enqueue(action);
        }
    }
}
