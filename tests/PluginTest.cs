using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Ominous;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The plug-in's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the plug-in as the example does, and takes the world down after each test.</summary>
public abstract class PluginTest : IDisposable
{
    protected static readonly string CfgPath = Path.Combine("BepInEx", "config", OminousPlugin.ModGUID + ".cfg");

    /// <summary>Starts from the default config with the given BepInEx settings, and loads the tracks.</summary>
    protected static void Start(string cfg = "EnableWebGui = false")
    {
        File.WriteAllText(CfgPath, cfg);
        File.Delete(OminousConfig.ConfigPath);
        Host.Start();
        Frames(10);
    }

    protected static void Frames(int count)
    {
        for (int i = 0; i < count; i++) StandInLoop.Tick(0.1f);
    }

    protected static AudioSource Source => Object.FindObjectsOfType<AudioSource>().Single();

    protected static Light Beacon => Object.FindObjectsOfType<Light>().SingleOrDefault(light => light.gameObject != OminousItem.WispBallPrefab);

    protected static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    protected PluginTest() => Directory.CreateDirectory(Path.GetDirectoryName(CfgPath));

    public void Dispose()
    {
        foreach (Component component in Object.FindObjectsOfType<Component>()) Object.Destroy(component.gameObject);
        Player.m_localPlayer = null;
        MusicMan.m_masterMusicVolume = 1f;
        File.Delete(CfgPath);
    }
}
