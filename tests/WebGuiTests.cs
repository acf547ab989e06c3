/*
 * Starts the plug-in with its web editor on a free local port and talks to it over HTTP: the page
 * and the config as JSON are served, bad posts are refused, and a good post is applied and saved.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;
using Ominous;
using Xunit;

/// <summary>The config editor on localhost.</summary>
public class WebGuiTests : PluginTest
{
    [Fact]
    public void EditorServesAndSavesTheConfigAndRefusesOthers()
    {
        int port = FreePort();
        Start($"EnableWebGui = true\nWebPort = {port}");
        var client = new HttpClient { BaseAddress = new System.Uri($"http://localhost:{port}/") };

        Assert.Contains("Troll", client.GetStringAsync("").Result);
        var config = JsonConvert.DeserializeObject<OminousConfigData>(client.GetStringAsync("api/config").Result);
        Assert.Equal(19, config.Creatures.Count);

        // Bad syntax, a JSON null and an object without creatures are each answered with 400.
        foreach (string bad in new[] { "not json", "null", "{ \"Enabled\": false }" })
        {
            Assert.Equal(HttpStatusCode.BadRequest, client.PostAsync("api/config", new StringContent(bad)).Result.StatusCode);
        }
        OminousConfigData before = OminousConfig.Data;
        Frames(1);
        // Even a frame later the config object is the same instance, so nothing refused was
        // applied.
        Assert.Same(before, OminousConfig.Data);

        config.Creatures[0].MaxDistance = 99f;
        config.Creatures.Add(new CreatureOminousEntry("Leech", "troll_jaws.wav", 30f, 10f, 1f, 5, "", 0));
        var answer = client.PostAsync("api/config", new StringContent(JsonConvert.SerializeObject(config))).Result;
        Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
        Frames(1);

        Assert.Equal(99f, OminousConfig.FindEntry("Troll").MaxDistance);
        // The posted Leech had tier 0 and has tier 2 once applied; the edit is also saved to the
        // file.
        Assert.Equal(2, OminousConfig.FindEntry("Leech").Tier);
        Assert.Contains("\"Leech\"", File.ReadAllText(OminousConfig.ConfigPath));
        Assert.Equal(HttpStatusCode.OK, client.PostAsync("api/reload", null).Result.StatusCode);
    }
}
