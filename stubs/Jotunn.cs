// Replacement for the Jotunn modding library, which cannot be had here: its logger, the prefab, item
// and localization managers and the item configs, doing their work on the game stand-in's ObjectDB.
using System;
using System.Collections.Generic;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn
{
    public static class Logger
    {
        public static void LogInfo(object data) => Console.WriteLine("[Info   :   Jotunn] " + data);

        public static void LogWarning(object data) => Console.WriteLine("[Warning:   Jotunn] " + data);

        public static void LogError(object data) => Console.WriteLine("[Error  :   Jotunn] " + data);
    }
}

namespace Jotunn.Configs
{
    public class ItemConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string CraftingStation { get; set; }
        public int MinStationLevel { get; set; }
        public int Amount { get; set; }
        public RequirementConfig[] Requirements { get; set; } = new RequirementConfig[0];
    }

    public class RequirementConfig
    {
        public string Item { get; set; }
        public int Amount { get; set; }
        public int AmountPerLevel { get; set; }
    }

    public static class CraftingStations
    {
        public const string Workbench = "piece_workbench";
    }
}

namespace Jotunn.Entities
{
    public class CustomItem
    {
        /// <summary>
        /// This stub ignores fixReference; Jotunn uses it to resolve mock references in the prefab.
        /// </summary>
        public CustomItem(GameObject itemPrefab, bool fixReference, ItemConfig itemConfig)
        {
            ItemPrefab = itemPrefab;
            ItemConfig = itemConfig;
        }

        public GameObject ItemPrefab { get; }
        public ItemConfig ItemConfig { get; }
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new PrefabManager();

        /// <summary>Raised once the game's ObjectDB holds the vanilla items.</summary>
        public static event Action OnVanillaPrefabsAvailable;

        /// <summary>Called once the game has loaded its items into ObjectDB.instance.</summary>
        public static void VanillaPrefabsLoaded() => OnVanillaPrefabsAvailable?.Invoke();

        public GameObject GetPrefab(string name) => ObjectDB.instance?.GetItemPrefab(name);

        public GameObject CreateClonedPrefab(string name, GameObject baseObject)
        {
            GameObject clone = UnityEngine.Object.Instantiate(baseObject);
            clone.name = name;
            return clone;
        }
    }

    public class ItemManager
    {
        public static ItemManager Instance { get; } = new ItemManager();

        public List<CustomItem> Items { get; } = new List<CustomItem>();

        /// <summary>
        /// This stub adds the prefab to ObjectDB.instance at once, so the ObjectDB must already
        /// exist. Jotunn instead keeps the item and adds it when the game fills its ObjectDB.
        /// </summary>
        public bool AddItem(CustomItem customItem)
        {
            Items.Add(customItem);
            ObjectDB.instance.m_items.Add(customItem.ItemPrefab);
            return true;
        }
    }

    public class LocalizationManager
    {
        public static LocalizationManager Instance { get; } = new LocalizationManager();

        public Dictionary<string, string> Tokens { get; } = new Dictionary<string, string>();

        public void AddToken(string token, string value, bool forceReplace)
        {
            if (forceReplace || !Tokens.ContainsKey(token)) Tokens[token] = value;
        }
    }
}
