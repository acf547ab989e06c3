/*
 * Checks OminousConfig against its JSON file and the track library against the tracks folder; only
 * the reload test starts the plug-in, the others call OminousConfig directly.
 */
using System.IO;
using Ominous;
using Xunit;

/// <summary>The config file and the tracks.</summary>
public class ConfigTests : PluginTest
{
    [Fact]
    public void LoadWritesDefaultsReadsEditsAndReplacesBadFiles()
    {
        File.Delete(OminousConfig.ConfigPath);
        OminousConfig.Load();
        string defaults = File.ReadAllText(OminousConfig.ConfigPath);
        Assert.Equal(19, OminousConfig.Data.Creatures.Count);

        // Every MaxDistance of 60.0 in the text becomes 99; the lowercase lookup below still finds
        // the Troll.
        File.WriteAllText(OminousConfig.ConfigPath, defaults.Replace("\"MaxDistance\": 60.0", "\"MaxDistance\": 99.0"));
        OminousConfig.Load();
        Assert.Equal(99f, OminousConfig.FindEntry("troll").MaxDistance);

        // Both broken syntax and a null creature list count as bad: the Troll is back at 60 and
        // the file is rewritten to the defaults.
        foreach (string bad in new[] { "{ not json", "{ \"Creatures\": null }" })
        {
            File.WriteAllText(OminousConfig.ConfigPath, bad);
            OminousConfig.Load();
            Assert.Equal(60f, OminousConfig.FindEntry("Troll").MaxDistance);
            Assert.Equal(defaults, File.ReadAllText(OminousConfig.ConfigPath));
        }

        // The first default entry is the Troll; a disabled entry is not found.
        OminousConfig.Data.Creatures[0].Enabled = false;
        Assert.Null(OminousConfig.FindEntry("Troll"));
    }

    [Fact]
    public void InferTierTakesTheBiomeThenTheName()
    {
        // A known biome decides (Plains gives 4); an unknown or null one falls back to the name.
        Assert.Equal(4, OminousConfig.InferTierForCreature("Wolf", "Plains"));
        Assert.Equal(3, OminousConfig.InferTierForCreature("Wolf", "Nowhere"));
        Assert.Equal(1, OminousConfig.InferTierForCreature("Boar", null));
    }

    [Fact]
    public void ReloadLoadsReferencedAndDroppedTracksAndCountsFailures()
    {
        Start();
        string extra = Path.Combine(OminousConfig.TracksDir, "extra.wav");
        string broken = Path.Combine(OminousConfig.TracksDir, "broken.wav");
        try
        {
            File.Copy(Path.Combine(OminousConfig.TracksDir, "troll_jaws.wav"), extra, true);
            File.WriteAllText(broken, "not audio");
            // Adds an unreferenced copy of a good track, a text file named .wav, and an entry
            // naming an absent file.
            OminousConfig.Data.Creatures.Add(new CreatureOminousEntry("Boar", "missing.wav", 10f, 5f, 1f, 1, "Meadows", 1));

            // A second reload while the first runs replaces it, so nothing is counted twice.
            OminousPlugin.Instance.ReloadTracks();
            OminousPlugin.Instance.ReloadTracks();
            Frames(10);

            // Four default tracks plus extra.wav load; broken.wav and missing.wav fail; lookups
            // ignore case.
            Assert.Equal(5, OminousPlugin.Library.Loaded);
            Assert.Equal(2, OminousPlugin.Library.Failed);
            Assert.Equal("extra.wav", OminousPlugin.Library.Get("EXTRA.wav").name);
            Assert.Null(OminousPlugin.Library.Get("broken.wav"));
        }
        finally
        {
            File.Delete(extra);
            File.Delete(broken);
        }
    }
}
