// Stand-in for the game's own types (assembly_valheim), which cannot be had here: items, status
// effects, characters and the player, the inventory, the item database and the music volume.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    [Serializable]
    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public int m_quality = 1;
        public Dictionary<string, string> m_customData;
        public GameObject m_dropPrefab;
        public bool m_equipped;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride, bool useDefaultTooltip) =>
            item.m_shared.m_name + "\n" + item.m_shared.m_description;

        public enum ItemType { None, Utility }

        [Serializable]
        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType;
            public int m_maxStackSize = 1;
            public float m_weight = 1f;
            public int m_maxQuality = 1;
            public StatusEffect m_equipStatusEffect;
        }
    }
}

public class StatusEffect : ScriptableObject { }

public class SE_Demister : StatusEffect
{
    public GameObject m_ballPrefab;
}

public class Character : MonoBehaviour
{
    private static readonly List<Character> s_characters = new List<Character>();

    public static List<Character> GetAllCharacters() => s_characters;

    private void Awake() => s_characters.Add(this);

    private void OnDestroy() => s_characters.Remove(this);
}

public class Humanoid : Character
{
    protected ItemDrop.ItemData m_utilityItem;
    private readonly Inventory m_inventory = new Inventory();

    public Inventory GetInventory() => m_inventory;

    /// <summary>
    /// Only Utility items can be equipped here, one at a time, whereas the game also equips weapons
    /// and armour.
    /// </summary>
    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Utility) return false;
        if (m_utilityItem != null) UnequipItem(m_utilityItem);
        m_utilityItem = item;
        item.m_equipped = true;
        return true;
    }

    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null) return;
        if (m_utilityItem == item) m_utilityItem = null;
        item.m_equipped = false;
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public bool AddItem(ItemDrop.ItemData item)
    {
        m_inventory.Add(item);
        return true;
    }

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public List<ItemDrop.ItemData> GetEquippedItems() => m_inventory.FindAll(item => item.m_equipped);
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new List<GameObject>();

    private void Awake() => instance = this;

    public GameObject GetItemPrefab(string name) => m_items.Find(item => item.name == name);
}

public static class MusicMan
{
    public static float m_masterMusicVolume = 1f;
}
