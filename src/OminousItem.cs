/*
 * Adds a craftable utility item cloned from a base game item, then answers questions about the
 * copy a player carries. Init registers localization tokens and subscribes RegisterItem to
 * Jotunn's vanilla-prefab event. RegisterItem clones a base prefab, renames it, clears its equip
 * effect, attaches a workbench recipe and caches the Demister's ball prefab. The lookup helpers
 * recognise the item by drop-prefab name, name token or display text, and the attunement helpers
 * read and write its quality and custom-data keys. A Harmony postfix appends an attunement and
 * range summary to the item's tooltip using those same helpers.
 */
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using System;
using System.Collections.Generic;
using HarmonyLib;
using Logger = Jotunn.Logger;

namespace Ominous
{
    /// <summary>
    /// Utility item module: registers the Ominous Sounder / Warning Item prefab,
    /// recipe, and equipped status tracking.
    /// </summary>
    public static class OminousItem
    {
        /// <summary>
        /// Name given to the cloned prefab; the lookups and the tooltip patch compare
        /// m_dropPrefab.name against it, with the name token and display text as further keys.
        /// </summary>
        public const string PrefabName = "OminousRadar";

        /// <summary>Cached reference to the registered prefab.</summary>
        public static GameObject ItemPrefab { get; private set; }

        /// <summary>Cached reference to the vanilla wisp ball prefab for beacon physics.</summary>
        public static GameObject WispBallPrefab { get; private set; }

        /// <summary>Initialize module hooks: register prefab and localized strings.</summary>
        public static void Init()
        {
            // Hook directly to Jotunn's vanilla prefabs readiness event to guarantee it fires
            PrefabManager.OnVanillaPrefabsAvailable += RegisterItem;

            // Localize tokens immediately
            LocalizationManager.Instance.AddToken("item_ominous_radar", "Ominous Sounder", false);
            // Both tokens are registered before the prefab exists; RegisterItem sets the item's
            // name and description to these keys with a leading $.
            LocalizationManager.Instance.AddToken("item_ominous_radar_desc", "An ancient runic proximity sounder and warning beacon. Floats beside you, illuminating the dark with a calm aura and sounding ominous alerts as predators close in.", false);
        }

        /// <summary>
        /// Runs only once Jotunn reports the game's prefabs available, so ItemPrefab and
        /// WispBallPrefab stay null until then, and also if registration fails.
        /// </summary>
        private static void RegisterItem()
        {
            // Unsubscribing first makes this a one-shot handler, so a later firing of the event
            // does not clone and register the item a second time.
            PrefabManager.OnVanillaPrefabsAvailable -= RegisterItem;

            // Any exception is logged and swallowed, leaving whatever was cached so far;
            // WispBallPrefab can end up set while ItemPrefab is not.
            try
            {
                // Fetch the Demister prefab directly to grab its ball prefab
                var demister = PrefabManager.Instance.GetPrefab("Demister");
                // Each link of the Demister chain is null-checked, and the as-cast yields null for
                // any other effect type, so a missing piece only leaves WispBallPrefab null and
                // registration goes on.
                if (demister != null)
                {
                    var demisterDrop = demister.GetComponent<ItemDrop>();
                    if (demisterDrop != null)
                    {
                        var demSE = demisterDrop.m_itemData.m_shared.m_equipStatusEffect as SE_Demister;
                        if (demSE != null)
                        {
                            WispBallPrefab = demSE.m_ballPrefab;
                        }
                    }
                }

                // Get the Wishbone prefab to clone
                GameObject prefab = PrefabManager.Instance.GetPrefab("Wishbone");
                // Tries two other base items in turn; if all three lookups return null, nothing is
                // registered.
                if (prefab == null)
                {
                    prefab = PrefabManager.Instance.GetPrefab("BeltStrength");
                }
                if (prefab == null)
                {
                    prefab = PrefabManager.Instance.GetPrefab("Demister");
                }

                if (prefab == null)
                {
                    Logger.LogWarning("[Ominous] Could not find base utility item to clone.");
                    return;
                }

                // Clone the prefab so we do not modify game items
                ItemPrefab = PrefabManager.Instance.CreateClonedPrefab(PrefabName, prefab);

                // Modify ItemData properties: rename, describe, clear status effect
                var itemDrop = ItemPrefab.GetComponent<ItemDrop>();
                // The overrides go to the clone's shared item data, so they hold for every
                // instance of the new item. m_maxQuality 6 matches the 1..6 clamp used throughout
                // this file, and clearing the equip effect stops the base item's own effect from
                // carrying over to the clone.
                if (itemDrop != null)
                {
                    itemDrop.m_itemData.m_shared.m_name = "$item_ominous_radar";
                    itemDrop.m_itemData.m_shared.m_description = "$item_ominous_radar_desc";
                    itemDrop.m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Utility;
                    itemDrop.m_itemData.m_shared.m_maxStackSize = 1;
                    itemDrop.m_itemData.m_shared.m_weight = 1.0f;
                    itemDrop.m_itemData.m_shared.m_maxQuality = 6;
                    itemDrop.m_itemData.m_shared.m_equipStatusEffect = null;
                }

                // Configure crafting recipe (workbench)
                var config = new ItemConfig
                {
                    Name = "Ominous Sounder",
                    Description = "An ancient runic proximity sounder and warning beacon. Floats beside you, illuminating the dark with a calm aura and sounding ominous alerts as predators close in.",
                    CraftingStation = CraftingStations.Workbench,
                    MinStationLevel = 1,
                    Amount = 1,
                    Requirements = new RequirementConfig[]
                    {
                        new RequirementConfig { Item = "Wood", Amount = 10, AmountPerLevel = 5 },
                        new RequirementConfig { Item = "Copper", Amount = 2, AmountPerLevel = 2 },
                        new RequirementConfig { Item = "Resin", Amount = 5, AmountPerLevel = 5 },
                        new RequirementConfig { Item = "LeatherScraps", Amount = 2, AmountPerLevel = 2 }
                    }
                };

                // Register custom item in ItemManager
                var customItem = new CustomItem(ItemPrefab, false, config);
                // Hands the clone and its recipe to Jotunn's ItemManager; the AmountPerLevel
                // values set the cost of each upgrade toward quality 6.
                ItemManager.Instance.AddItem(customItem);

                Logger.LogInfo("[Ominous] Registered 'Ominous Sounder' utility item and recipe.");
            }
            catch (Exception e)
            {
                Logger.LogError($"[Ominous] Failed to register Ominous Sounder item: {e}");
            }
        }

        /// <summary>Cached access to Humanoid's private m_utilityItem field.</summary>
        private static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> s_utilityItem =
            AccessTools.FieldRefAccess<Humanoid, ItemDrop.ItemData>("m_utilityItem");

        /// <summary>Helper to determine if the Ominous Sounder is equipped on the player.</summary>
        public static ItemDrop.ItemData GetEquippedSounder(Player player)
        {
            // Returns the first match from the utility slot or, failing that, from the equipped
            // list; null for no player or no match.
            if (player == null) return null;

            // A) Direct utility slot lookup — matches actual equip slot exactly
            try
            {
                // Reads the private slot field through the cached accessor; the empty catch below
                // means a failed read just moves on to the inventory scan.
                var item = s_utilityItem(player);
                if (item != null)
                {
                    // Match by dropPrefab name (e.g. "OminousRadar") or display name
                    if (item.m_dropPrefab != null &&
                        string.Equals(item.m_dropPrefab.name, PrefabName, StringComparison.OrdinalIgnoreCase))
                    {
                        return item;
                    }
                    // Case-insensitive checks accept either the localization token or the plain
                    // display text.
                    if (string.Equals(item.m_shared.m_name, "$item_ominous_radar", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(item.m_shared.m_name, "Ominous Sounder", StringComparison.OrdinalIgnoreCase))
                    {
                        return item;
                    }
                }
            }
            catch { }

            // B) Fallback: loop through equipped items and match by prefab name or display name
            var inventory = player.GetInventory();
            if (inventory != null)
            {
                // Only Utility-type items are considered, and names are compared with exact case
                // here, unlike the slot check above, so a name differing only in case matches
                // there but not here.
                foreach (var item in inventory.GetEquippedItems())
                {
                    if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Utility)
                    {
                        // Match by dropPrefab name OR by display name
                        if ((item.m_dropPrefab != null && item.m_dropPrefab.name == PrefabName) ||
                            item.m_shared.m_name == "$item_ominous_radar" ||
                            item.m_shared.m_name == "Ominous Sounder")
                        {
                            return item;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>Helper to find the Sounder in the inventory (even if unequipped).</summary>
        public static ItemDrop.ItemData FindSounderInInventory(Player player)
        {
            // Walks every inventory item in order and returns the first sounder, whether or not it
            // is equipped.
            if (player == null || player.GetInventory() == null) return null;

            foreach (var item in player.GetInventory().GetAllItems())
            {
                if (item.m_dropPrefab != null && string.Equals(item.m_dropPrefab.name, PrefabName, StringComparison.OrdinalIgnoreCase))
                {
                    return item;
                }
                if (string.Equals(item.m_shared.m_name, "$item_ominous_radar", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(item.m_shared.m_name, "Ominous Sounder", StringComparison.OrdinalIgnoreCase))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>Check if any sounder is equipped.</summary>
        public static bool IsSounderEquipped(Player player)
        {
            return GetEquippedSounder(player) != null;
        }

        /// <summary>Get the quality/tier metadata of the sounder.</summary>
        public static int GetSounderQuality(ItemDrop.ItemData sounder)
        {
            // A missing sounder counts as quality 1, and stored quality is clamped to 1..6, so 0
            // reads as 1 and 9 as 6.
            if (sounder == null) return 1;
            return Mathf.Clamp(sounder.m_quality, 1, 6);
        }

        /// <summary>
        /// Quality alone unlocks a tier: a quality-4 sounder returns true for any requiredTier up
        /// to 4 without reading custom data. Since clamped quality is at least 1, the default
        /// requiredTier 1 is true for every non-null sounder.
        /// </summary>
        public static bool IsBiomeAttuned(ItemDrop.ItemData sounder, string biome, int requiredTier = 1)
        {
            if (sounder == null) return false;
            int quality = Mathf.Clamp(sounder.m_quality, 1, 6);
            if (quality >= requiredTier) return true;

            // Otherwise custom-data keys decide. The key for the asked biome counts at any tier,
            // and a higher-tier key covers lower tiers: at requiredTier 3, a quality-1 sounder
            // holding only "Ominous_Plains" passes the tier-4 check, while "Ominous_Swamp" counts
            // only at requiredTier 2 or below.
            if (sounder.m_customData != null)
            {
                // Check specific biome attunement key
                if (!string.IsNullOrEmpty(biome) && sounder.m_customData.ContainsKey("Ominous_" + biome))
                {
                    return true;
                }
                // Check higher-tier keys for indirect attunements
                if (requiredTier <= 2 && (sounder.m_customData.ContainsKey("Ominous_Swamp") || sounder.m_customData.ContainsKey("Ominous_Ocean")))
                {
                    return true;
                }
                if (requiredTier <= 3 && sounder.m_customData.ContainsKey("Ominous_Mountain"))
                {
                    return true;
                }
                if (requiredTier <= 4 && sounder.m_customData.ContainsKey("Ominous_Plains"))
                {
                    return true;
                }
                if (requiredTier <= 5 && sounder.m_customData.ContainsKey("Ominous_Mistlands"))
                {
                    return true;
                }
                if (requiredTier <= 6 && sounder.m_customData.ContainsKey("Ominous_Ashlands"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Records a biome key and raises quality, never lowering it. A tier-4 call on a quality-2
        /// sounder sets "Ominous_" plus the biome and quality 4; tier 9 clamps to 6; tier 3 on
        /// quality 5 leaves 5.
        /// </summary>
        public static void AttuneBiome(ItemDrop.ItemData sounder, string biome, int tier)
        {
            if (sounder == null) return;
            // Creates the dictionary on first use so the key write below has somewhere to go.
            if (sounder.m_customData == null)
            {
                sounder.m_customData = new Dictionary<string, string>();
            }
            // An empty biome writes no key, but the quality raise below still applies.
            if (!string.IsNullOrEmpty(biome))
            {
                sounder.m_customData["Ominous_" + biome] = "true";
            }
            if (tier > sounder.m_quality)
            {
                sounder.m_quality = Mathf.Clamp(tier, 1, 6);
            }
        }
    }

    /// <summary>
    /// Targets the GetTooltip overload with exactly this parameter list; Harmony fills item by
    /// parameter name and __result with the text the original returned, which the postfix may
    /// replace.
    /// </summary>
    [HarmonyPatch(typeof(ItemDrop.ItemData), "GetTooltip", new Type[] { typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool) })]
    public static class Patch_ItemData_GetTooltip
    {
        [HarmonyPostfix]
        public static void Postfix(ItemDrop.ItemData item, ref string __result)
        {
            if (item == null) return;
            // Recognition uses exact-case checks on the same three keys as the equipped-item
            // fallback.
            bool isRadar = (item.m_dropPrefab != null && item.m_dropPrefab.name == OminousItem.PrefabName) ||
                           item.m_shared.m_name == "$item_ominous_radar" ||
                           item.m_shared.m_name == "Ominous Sounder";
            if (!isRadar) return;

            int quality = Mathf.Clamp(item.m_quality, 1, 6);

            // Each line passes its own tier as requiredTier, so quality alone can unlock it; a
            // quality-3 item shows Swamp & Ocean and Mountains unlocked with no custom-data keys
            // at all.
            bool attunedSwamp = OminousItem.IsBiomeAttuned(item, "Swamp", 2);
            bool attunedMountain = OminousItem.IsBiomeAttuned(item, "Mountain", 3);
            bool attunedPlains = OminousItem.IsBiomeAttuned(item, "Plains", 4);
            bool attunedMistlands = OminousItem.IsBiomeAttuned(item, "Mistlands", 5);
            bool attunedAshlands = OminousItem.IsBiomeAttuned(item, "Ashlands", 6);

            // Display-only ranges grow per quality step: quality 1 gives 50m and 14m, quality 3
            // gives 60m and 18m, quality 6 gives 75m and 24m.
            float threatRange = 50f + (quality - 1) * 5f;
            float beaconRange = 14f + (quality - 1) * 2f;

            System.Text.StringBuilder sb = new System.Text.StringBuilder(__result);
            sb.AppendLine();
            // The leading \n plus the AppendLine before it leave a blank gap between the game's
            // text and this block; the color tags are rendered by the tooltip's rich text.
            sb.AppendLine($"\n<color=#FFD760>✦ Biome Attunements (Tier {quality}/6) ✦</color>");
            sb.AppendLine($"<color=#40C8FF>Threat Radar Range:</color> {threatRange:N0}m");
            sb.AppendLine($"<color=#40C8FF>Beacon Aura Range:</color> {beaconRange:N0}m");

            // Listed as unlocked without a check, matching IsBiomeAttuned returning true at tier 1
            // for any sounder.
            sb.AppendLine("<color=#60E070>  ✓ Meadows & Black Forest</color>");
            sb.AppendLine(attunedSwamp ? "<color=#60E070>  ✓ Swamp & Ocean</color>" : "<color=#808080>  ✗ Swamp & Ocean (Locked)</color>");
            sb.AppendLine(attunedMountain ? "<color=#60E070>  ✓ Mountains</color>" : "<color=#808080>  ✗ Mountains (Locked)</color>");
            sb.AppendLine(attunedPlains ? "<color=#60E070>  ✓ Plains</color>" : "<color=#808080>  ✗ Plains (Locked)</color>");
            sb.AppendLine(attunedMistlands ? "<color=#60E070>  ✓ Mistlands</color>" : "<color=#808080>  ✗ Mistlands (Locked)</color>");
            sb.AppendLine(attunedAshlands ? "<color=#60E070>  ✓ Ashlands & Deep North</color>" : "<color=#808080>  ✗ Ashlands & Deep North (Locked)</color>");

            __result = sb.ToString();
        }
    }
}
