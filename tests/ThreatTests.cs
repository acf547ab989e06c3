/*
 * Drives the threat music and the beacon light through frames of the stub loop, with the sounder
 * equipped through Host and creatures spawned by name at a distance. It checks playback, ducking
 * of the game music, the rules that keep the music silent, and the beacon's size, flash and
 * removal.
 */
using Ominous;
using UnityEngine;
using Xunit;

/// <summary>The threat music and the beacon, through the plug-in's own [Ominous_Core].</summary>
public class ThreatTests : PluginTest
{
    [Fact]
    public void ApproachingTrollPlaysDucksAndFadesOut()
    {
        Start();
        MusicMan.m_masterMusicVolume = 0.7f;
        Host.Equip(1);
        Character troll = Host.Spawn("Troll", 30f);
        Frames(30);

        Assert.True(Source.isPlaying);
        Assert.Equal("troll_jaws.wav", Source.clip.name);
        float volume = Source.volume, pitch = Source.pitch;
        Assert.True(volume > 0f && pitch > 1f);
        Assert.True(MusicMan.m_masterMusicVolume < 0.7f);

        // Nearer is louder and higher: moving the Troll from 30 to 20 raises both volume and pitch
        // within five frames.
        troll.transform.position = new Vector3(20f, 0f, 0f);
        Frames(5);
        Assert.True(Source.volume > volume && Source.pitch > pitch);

        Host.Clear();
        Frames(40);
        Assert.False(Source.isPlaying);
        // After the fade the music volume is back exactly at the value set before.
        Assert.Equal(0.7f, MusicMan.m_masterMusicVolume);
    }

    /// <summary>
    /// A Troll past its 60 m range, a Wolf at 10 m with a tier-1 sounder, an unequipped sounder
    /// while one is required, and a disabled plug-in all stay silent; with a Skeleton nearer, the
    /// Troll's track still plays.
    /// </summary>
    [Theory]
    [InlineData(true, true, true, "Troll:61", null)]
    [InlineData(true, true, true, "Wolf:10", null)]
    [InlineData(false, true, true, "Troll:30", null)]
    [InlineData(false, false, true, "Troll:30", "troll_jaws.wav")]
    [InlineData(true, true, false, "Troll:30", null)]
    [InlineData(true, true, true, "Skeleton:15 Troll:50", "troll_jaws.wav")]
    public void ThreatRules(bool equipped, bool requireEquipped, bool enabled, string creatures, string track)
    {
        Start();
        OminousConfig.Data.RequireEquippedItem = requireEquipped;
        OminousConfig.Data.Enabled = enabled;
        Host.Equip(1);
        if (!equipped) Host.Unequip();
        foreach (string creature in creatures.Split(' '))
        {
            Host.Spawn(creature.Split(':')[0], float.Parse(creature.Split(':')[1]));
        }
        Frames(10);

        Assert.Equal(track, Source.isPlaying ? Source.clip.name : null);
    }

    [Fact]
    public void BeaconLightsFlashesAndGoes()
    {
        Start();
        Host.Equip(3);
        Frames(1);
        // Tier 3 gives an 18 m range at a resting intensity of 1.2, at a height of 1.8.
        Assert.Equal(18f, Beacon.range);
        Assert.Equal(1.2f, Beacon.intensity, 3);
        Assert.Equal(1.8f, Beacon.transform.position.y);

        Host.Spawn("Troll", 40f);
        Frames(3);
        // A threat in range makes it flash above 1.5, and twelve frames later it is back at rest.
        Assert.True(Beacon.intensity > 1.5f);
        Frames(12);
        Assert.Equal(1.2f, Beacon.intensity, 3);

        Host.Unequip();
        Frames(1);
        Assert.Null(Beacon);

        OminousConfig.Data.EnableBeaconLight = false;
        Host.Equip(3);
        Frames(1);
        Assert.Null(Beacon);
    }
}
