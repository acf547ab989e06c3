using UnityEngine;

namespace Ominous
{
    /// <summary>
    /// While a sounder is equipped, floats a light beside the player; Ping() flashes it.
    /// </summary>
    public class OminousBeacon : MonoBehaviour
    {
        private static readonly Vector3 s_offset = new Vector3(0.5f, 1.8f, 0.5f);

        private GameObject m_ball;
        private Light m_light;
        /// <summary>Flash strength, 1 right after a ping, back to 0 over one second.</summary>
        private float m_pulse;

        public void Ping()
        {
            m_pulse = 1f;
        }

        private void Update()
        {
            OminousConfigData data = OminousConfig.Data;
            Player player = Player.m_localPlayer;
            ItemDrop.ItemData sounder = data.Enabled && data.EnableBeaconLight ? OminousItem.GetEquippedSounder(player) : null;
            if (sounder == null)
            {
                if (m_ball != null) Destroy(m_ball);
                m_ball = null;
                return;
            }

            if (m_ball == null)
            {
                m_ball = OminousItem.WispBallPrefab != null ? Instantiate(OminousItem.WispBallPrefab) : new GameObject("OminousBeacon");
                m_light = m_ball.GetComponentInChildren<Light>() ?? m_ball.AddComponent<Light>();
            }
            m_ball.transform.position = player.transform.position + s_offset;
            m_pulse = Mathf.MoveTowards(m_pulse, 0f, Time.deltaTime);
            // The same range as the tooltip's "Beacon Aura Range".
            m_light.range = data.BeaconLightRange + (OminousItem.GetSounderQuality(sounder) - 1) * 2f;
            m_light.intensity = data.BeaconBaseIntensity * (1f + m_pulse);
        }
    }
}
