using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using Logger = Jotunn.Logger;

namespace Ominous
{
    /// <summary>The loaded audio tracks, by file name as the config writes it.</summary>
    public class ClipLibrary
    {
        private readonly Dictionary<string, AudioClip> m_clips = new Dictionary<string, AudioClip>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Raised by each Reset, so that a load still running stops when a newer one starts.</summary>
        private int m_generation;

        public int Loaded { get; private set; }
        public int Failed { get; private set; }

        public AudioClip Get(string name)
        {
            return name != null && m_clips.TryGetValue(name.Trim(), out AudioClip clip) ? clip : null;
        }

        public void Reset()
        {
            m_clips.Clear();
            Loaded = 0;
            Failed = 0;
            m_generation++;
        }

        /// <summary>Coroutine: loads each named file of dir in turn, then calls onDone; a newer load or a
        /// Reset stops it.</summary>
        public IEnumerator LoadAll(IEnumerable<string> names, string dir, Action onDone)
        {
            Reset();
            int generation = m_generation;
            foreach (string name in names)
            {
                string path = Path.Combine(dir, name);
                if (!File.Exists(path))
                {
                    Failed++;
                    Logger.LogWarning("[Ominous] Track not found: " + path);
                    continue;
                }

                AudioType type = string.Equals(Path.GetExtension(path), ".mp3", StringComparison.OrdinalIgnoreCase) ? AudioType.MPEG : AudioType.WAV;
                using (UnityWebRequest req = UnityWebRequestMultimedia.GetAudioClip("file://" + path, type))
                {
                    yield return req.SendWebRequest();
                    if (generation != m_generation) yield break;
                    if (req.result != UnityWebRequest.Result.Success)
                    {
                        Failed++;
                        Logger.LogWarning($"[Ominous] Failed to load track {path}: {req.error}");
                        continue;
                    }
                    m_clips[name] = DownloadHandlerAudioClip.GetContent(req);
                    Loaded++;
                }
            }
            onDone?.Invoke();
        }
    }
}
