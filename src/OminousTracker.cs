/*
 * Every ScanInterval seconds of frame time, this picks the creature the local player's sounder
 * should warn of and passes it, with an intensity, to the OminousAudio on the same GameObject. A
 * sounder counts when it is equipped, or anywhere in the inventory unless RequireEquippedItem is
 * set. With no sounder, or with the plug-in disabled, it passes a null threat. Creatures that came
 * inside their MaxDistance since the last scan are logged and may ping the beacon.
 */
using System.Collections.Generic;
using UnityEngine;
using Logger = Jotunn.Logger;

namespace Ominous
{
    /// <summary>
    /// Scans the creatures around the local player every ScanInterval seconds and hands the strongest
    /// threat that the player's sounder is attuned to to OminousAudio.
    /// </summary>
    public class OminousTracker : MonoBehaviour
    {
        private OminousAudio m_audio;
        private OminousBeacon m_beacon;
        private float m_sinceScan;
        /// <summary>Creatures that were inside their MaxDistance at the last scan.</summary>
        private HashSet<Character> m_inside = new HashSet<Character>();

        private void Awake()
        {
            // OminousAudio must already be on this GameObject when Awake runs, because Scan calls
            // it unchecked; the beacon may be missing and is null-checked.
            m_audio = GetComponent<OminousAudio>();
            m_beacon = GetComponent<OminousBeacon>();
        }

        private void Update()
        {
            m_sinceScan += Time.deltaTime;
            if (m_sinceScan < OminousConfig.Data.ScanInterval) return;
            // The timer is reset to zero rather than reduced by the interval, so leftover time is
            // dropped: with a 0.5 s interval and 0.2 s frames, 0.2, 0.4, 0.6 triggers a scan every
            // 0.6 s.
            m_sinceScan = 0f;
            Scan();
        }

        private void Scan()
        {
            OminousConfigData data = OminousConfig.Data;
            Player player = Player.m_localPlayer;
            ItemDrop.ItemData sounder = null;
            if (data.Enabled && player != null)
            {
                sounder = OminousItem.GetEquippedSounder(player);
                if (sounder == null && !data.RequireEquippedItem) sounder = OminousItem.FindSounderInInventory(player);
            }

            CreatureOminousEntry threat = null;
            float threatDistance = 0f;
            var inside = new HashSet<Character>();
            if (sounder != null)
            {
                foreach (Character character in Character.GetAllCharacters())
                {
                    // Stripping the suffix lets "Troll(Clone)" match an entry whose Prefab is
                    // "Troll".
                    string prefabName = character.gameObject.name.Replace("(Clone)", "");
                    CreatureOminousEntry entry = OminousConfig.FindEntry(prefabName);
                    if (entry == null || !OminousItem.IsBiomeAttuned(sounder, entry.Biome, entry.Tier)) continue;
                    float distance = Vector3.Distance(player.transform.position, character.transform.position);
                    if (distance > entry.MaxDistance) continue;

                    inside.Add(character);
                    if (!m_inside.Contains(character))
                    {
                        Logger.LogInfo($"[Ominous] {prefabName} entered the perimeter at {distance:N0}m.");
                        if (data.PingOnPerimeterEnter && m_beacon != null) m_beacon.Ping();
                    }
                    // A higher Priority always wins; among equal priorities the nearer creature is
                    // kept.
                    if (threat == null || entry.Priority > threat.Priority || (entry.Priority == threat.Priority && distance < threatDistance))
                    {
                        threat = entry;
                        threatDistance = distance;
                    }
                }
            }
            // The set is rebuilt on each scan, so a creature that leaves and comes back is
            // announced again. With no sounder the set is emptied.
            m_inside = inside;

            // InverseLerp clamps its result. With MinDistance 10 and MaxDistance 50, a creature at
            // 30 m gives 1 - 0.5 = 0.5, one at 5 m gives 1, and one at 50 m gives 0.
            float intensity = threat == null ? 0f : 1f - Mathf.InverseLerp(threat.MinDistance, threat.MaxDistance, threatDistance);
            m_audio.SetThreat(threat, intensity);
        }
    }
}
