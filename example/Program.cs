// The start: does what the mod loader (BepInEx) and the game do for the plug-in, and no more. It builds
// the game's item database, loads OminousPlugin, places the local player, then runs 30 frames a second
// and takes typed commands.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading;
using Jotunn.Managers;
using Ominous;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>The loader's and the game's part, also used by the tests.</summary>
public static class Host
{
    /// <summary>The GameObject that the loader added the plug-in to.</summary>
    public static GameObject PluginObject { get; private set; }

    /// <summary>
    /// The order of steps matters. Adding ObjectDB first lets its Awake set ObjectDB.instance for
    /// the managers. The plug-in is added before VanillaPrefabsLoaded because that call raises
    /// OnVanillaPrefabsAvailable only to handlers already subscribed. The player comes last, so
    /// Player.m_localPlayer is null until then.
    /// </summary>
    public static void Start()
    {
        ObjectDB objectDB = new GameObject("_GameMain").AddComponent<ObjectDB>();
        var ball = new GameObject("demister_ball");
        ball.AddComponent<Light>();
        objectDB.m_items.Add(Item("Wishbone", null));
        objectDB.m_items.Add(Item("Demister", new SE_Demister { m_ballPrefab = ball }));

        PluginObject = new GameObject("BepInEx_Manager");
        PluginObject.AddComponent<OminousPlugin>();
        PrefabManager.VanillaPrefabsLoaded();
        // Player derives from Character, so its Awake also puts it in Character.GetAllCharacters;
        // that is why Clear has to skip it.
        Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
    }

    private static GameObject Item(string name, StatusEffect equipEffect)
    {
        var prefab = new GameObject(name);
        ItemDrop.ItemData.SharedData shared = prefab.AddComponent<ItemDrop>().m_itemData.m_shared;
        shared.m_name = "$item_" + name.ToLowerInvariant();
        shared.m_itemType = ItemDrop.ItemData.ItemType.Utility;
        shared.m_equipStatusEffect = equipEffect;
        return prefab;
    }

    /// <summary>A sounder made from the registered prefab, put in the inventory and equipped.</summary>
    public static ItemDrop.ItemData Equip(int quality)
    {
        // Only the ItemData is kept; the instantiated GameObject is destroyed, and m_dropPrefab is
        // pointed back at the registered prefab.
        GameObject drop = Object.Instantiate(OminousItem.ItemPrefab);
        ItemDrop.ItemData item = drop.GetComponent<ItemDrop>().m_itemData;
        Object.Destroy(drop);
        item.m_dropPrefab = OminousItem.ItemPrefab;
        // The quality is not range-checked; whatever integer the equip command parsed is stored.
        item.m_quality = quality;
        Player.m_localPlayer.GetInventory().AddItem(item);
        Player.m_localPlayer.EquipItem(item);
        return item;
    }

    public static void Unequip()
    {
        // GetEquippedItems builds a new list with FindAll, so unequipping inside the loop does not
        // change the list being enumerated.
        foreach (ItemDrop.ItemData item in Player.m_localPlayer.GetInventory().GetEquippedItems()) Player.m_localPlayer.UnequipItem(item);
    }

    public static Character Spawn(string prefab, float metres)
    {
        // The "(Clone)" suffix matches what Instantiate would give; the tracker strips it to look
        // up the config entry.
        var creature = new GameObject(prefab + "(Clone)");
        // The creature is placed along the x axis from the player, so 12 puts it 12 m away and -12
        // puts it the same distance on the other side.
        creature.transform.position = Player.m_localPlayer.transform.position + new Vector3(metres, 0f, 0f);
        return creature.AddComponent<Character>();
    }

    public static void Clear()
    {
        // ToArray is needed because destroying a Character removes it from the static list in its
        // OnDestroy.
        foreach (Character character in Character.GetAllCharacters().ToArray())
        {
            if (character != Player.m_localPlayer) Object.Destroy(character.gameObject);
        }
    }
}

public static class Program
{
    private const string Commands = "Commands: equip <quality>, unequip, spawn <prefab> <metres>, clear, status, tooltip, quit";

    public static void Main()
    {
        Host.Start();
        Console.WriteLine("Config: " + OminousConfig.ConfigPath);
        Console.WriteLine("Tracks: " + OminousConfig.TracksDir);
        Console.WriteLine(Commands);

        // Console.ReadLine blocks, so it runs on a background thread; the queue hands lines to
        // this thread, which runs all game and plug-in code.
        var lines = new ConcurrentQueue<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Enqueue(line);
            // A null from ReadLine means input has ended, for example a piped file ran out, and
            // this is turned into a quit.
            lines.Enqueue("quit");
        }) { IsBackground = true }.Start();

        // Each pass runs every queued command, then one 1/30 s tick, then sleeps 33 ms (integer
        // 1000/30). The tick's own time is not counted, so real frames come a little slower than
        // 30 a second.
        while (true)
        {
            while (lines.TryDequeue(out string line))
            {
                if (Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries))) continue;
                // Quitting destroys the plug-in's GameObject, with its components, before Main
                // returns.
                Object.Destroy(Host.PluginObject);
                return;
            }
            StandInLoop.Tick(1f / 30f);
            Thread.Sleep(1000 / 30);
        }
    }

    /// <summary>Runs one command; false for quit.</summary>
    private static bool Run(string[] words)
    {
        // A blank or all-space line gives no words, so FirstOrDefault yields null and the default
        // case prints the command list.
        switch (words.FirstOrDefault())
        {
            case "quit":
                return false;
            // A wrong word count or a non-numeric quality fails the guard and falls through to the
            // default help text.
            case "equip" when words.Length == 2 && int.TryParse(words[1], out int quality):
                Host.Equip(quality);
                Console.WriteLine($"Equipped an Ominous Sounder of quality {quality}.");
                break;
            case "unequip":
                Host.Unequip();
                Console.WriteLine("Unequipped.");
                break;
            // The invariant culture makes "2.5" parse the same under any system locale.
            case "spawn" when words.Length == 3 && float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float metres):
                Host.Spawn(words[1], metres);
                Console.WriteLine($"Spawned {words[1]} {metres}m away.");
                break;
            case "clear":
                Host.Clear();
                Console.WriteLine("Creatures removed.");
                break;
            case "status":
                AudioSource source = Object.FindObjectsOfType<AudioSource>().First();
                Console.WriteLine($"Track: {source.clip?.name ?? "none"}, volume {source.volume:F2}, pitch {source.pitch:F2}, playing {source.isPlaying}; music volume {MusicMan.m_masterMusicVolume:F2}");
                // Any Light on the WispBallPrefab object itself is skipped, and the first other
                // Light found is reported as the beacon.
                Light beacon = Object.FindObjectsOfType<Light>().FirstOrDefault(light => light.gameObject != OminousItem.WispBallPrefab);
                Console.WriteLine(beacon == null ? "Beacon: off" : $"Beacon: range {beacon.range:F1}, intensity {beacon.intensity:F2}");
                break;
            case "tooltip":
                // If no sounder is equipped, the tooltip is built from the registered prefab's own
                // item data at its stored quality.
                ItemDrop.ItemData item = OminousItem.GetEquippedSounder(Player.m_localPlayer) ?? OminousItem.ItemPrefab.GetComponent<ItemDrop>().m_itemData;
                Console.WriteLine(ItemDrop.ItemData.GetTooltip(item, item.m_quality, false, 0f, 1, false));
                break;
            default:
                Console.WriteLine(Commands);
                break;
        }
        return true;
    }
}
