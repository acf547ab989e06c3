using UnityEngine;
using Logger = Jotunn.Logger;

namespace Ominous
{
    /// <summary>
    /// Plays the current threat's track on a looping source, fading it in and out, and ducks the
    /// game's music under it.
    /// </summary>
    public class OminousAudio : MonoBehaviour
    {
        private AudioSource m_source;
        private CreatureOminousEntry m_threat;
        private float m_intensity;
        /// <summary>Fade level, 0..1.</summary>
        private float m_level;
        /// <summary>Volume at full fade level: the playing threat's volume, intensity and master volume.</summary>
        private float m_fullVolume;
        /// <summary>The music volume from before the track started, put back when it stops.</summary>
        private float m_musicVolume;

        private void Awake()
        {
            m_source = gameObject.AddComponent<AudioSource>();
            m_source.loop = true;
        }

        /// <summary>Called by the tracker on each scan; a null entry means no threat.</summary>
        public void SetThreat(CreatureOminousEntry entry, float intensity)
        {
            m_threat = entry;
            m_intensity = intensity;
        }

        private void Update()
        {
            OminousConfigData data = OminousConfig.Data;
            AudioClip clip = m_threat != null ? OminousPlugin.Library.Get(m_threat.Track) : null;
            // A different clip waits until the playing one has faded out.
            float target = clip != null && (clip == m_source.clip || !m_source.isPlaying) ? 1f : 0f;
            float speed = target > m_level ? data.FadeInSpeed : data.FadeOutSpeed;
            m_level = Mathf.MoveTowards(m_level, target, speed * Time.deltaTime);

            if (m_level <= 0f)
            {
                StopTrack();
                return;
            }
            if (!m_source.isPlaying)
            {
                m_source.clip = clip;
                m_source.Play();
                m_musicVolume = MusicMan.m_masterMusicVolume;
                Logger.LogInfo($"[Ominous] Playing {m_threat.Track} for {m_threat.Prefab}.");
            }
            if (clip == m_source.clip)
            {
                m_fullVolume = m_threat.Volume * m_intensity * data.MasterVolume;
                m_source.pitch = data.PitchScaling ? 1f + 0.2f * m_intensity : 1f;
            }
            m_source.volume = m_level * m_fullVolume;
            MusicMan.m_masterMusicVolume = m_musicVolume * (1f - data.DuckingStrength * m_level);
        }

        private void StopTrack()
        {
            if (!m_source.isPlaying) return;
            m_source.Stop();
            MusicMan.m_masterMusicVolume = m_musicVolume;
            Logger.LogInfo("[Ominous] Threat track stopped.");
        }

        private void OnDestroy()
        {
            StopTrack();
        }
    }
}
