/*
 * Starts the plug-in through PluginTest and checks what it builds and takes down: settings from
 * the BepInEx cfg, the core components, the registered item with its recipe and tokens, the equip
 * and attunement rules of OminousItem, the patched tooltip, and a shutdown that undoes the patch,
 * the track library and the web editor.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Jotunn.Configs;
using Jotunn.Managers;
using Ominous;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The start, the item, its rules and tooltip, and the shutdown.</summary>
public class PluginTests : PluginTest
{
    [Fact]
    public void StartReadsSettingsAndBuildsTheCore()
    {
        int port = FreePort();
        // The cfg turns the plug-in off; the in-memory Data follows it while the JSON file keeps
        // the default "Enabled": true, so the setting is not written back.
        Start($"[General]\nEnabled = false\nEnableWebGui = false\nWebPort = {port}");

        Assert.False(OminousConfig.Data.Enabled);
        Assert.Contains("\"Enabled\": true", File.ReadAllText(OminousConfig.ConfigPath));
        Assert.Single(Object.FindObjectsOfType<OminousAudio>());
        Assert.Single(Object.FindObjectsOfType<OminousBeacon>());
        Assert.Single(Object.FindObjectsOfType<OminousTracker>());
        Assert.Equal(4, OminousPlugin.Library.Loaded);
        // With EnableWebGui false nothing listens on the chosen port, so the request fails.
        Assert.ThrowsAny<HttpRequestException>(() => new HttpClient().GetStringAsync($"http://localhost:{port}/api/config").GetAwaiter().GetResult());
    }

    [Fact]
    public void VanillaPrefabsRegisterTheSounder()
    {
        Start();

        ItemDrop.ItemData.SharedData shared = OminousItem.ItemPrefab.GetComponent<ItemDrop>().m_itemData.m_shared;
        Assert.Equal("OminousRadar", OminousItem.ItemPrefab.name);
        Assert.Equal("$item_ominous_radar", shared.m_name);
        Assert.Equal(ItemDrop.ItemData.ItemType.Utility, shared.m_itemType);
        Assert.Equal(6, shared.m_maxQuality);
        Assert.Null(shared.m_equipStatusEffect);
        Assert.Same(OminousItem.ItemPrefab, ObjectDB.instance.GetItemPrefab("OminousRadar"));

        // The vanilla Wishbone keeps its own name and a max quality of 1 after the sounder is
        // registered.
        ItemDrop.ItemData.SharedData wishbone = ObjectDB.instance.GetItemPrefab("Wishbone").GetComponent<ItemDrop>().m_itemData.m_shared;
        Assert.Equal("$item_wishbone", wishbone.m_name);
        Assert.Equal(1, wishbone.m_maxQuality);
        Assert.NotNull(OminousItem.WispBallPrefab.GetComponent<Light>());

        ItemConfig recipe = ItemManager.Instance.Items.Last().ItemConfig;
        Assert.Equal(CraftingStations.Workbench, recipe.CraftingStation);
        Assert.Equal(new[] { "Wood", "Copper", "Resin", "LeatherScraps" }, recipe.Requirements.Select(r => r.Item));
        Assert.Equal("Ominous Sounder", LocalizationManager.Instance.Tokens["item_ominous_radar"]);
        Assert.True(LocalizationManager.Instance.Tokens.ContainsKey("item_ominous_radar_desc"));
    }

    [Fact]
    public void EquipTierAndAttunementRules()
    {
        Start();
        Player player = Player.m_localPlayer;
        ItemDrop.ItemData sounder = Host.Equip(2);
        Assert.Same(sounder, OminousItem.GetEquippedSounder(player));

        Host.Unequip();
        Assert.Null(OminousItem.GetEquippedSounder(player));
        // Unequipped, the sounder is no longer found as equipped but is still found in the
        // inventory.
        Assert.Same(sounder, OminousItem.FindSounderInInventory(player));
        // Marked equipped without being in the utility slot: found through the equipped items.
        sounder.m_equipped = true;
        Assert.Same(sounder, OminousItem.GetEquippedSounder(player));

        // The sounder equipped at 2 covers the tier-2 Swamp but not the tier-3 Mountain; attuning
        // raises the quality to the biome's tier, and attuning a lower tier leaves it at 3.
        Assert.True(OminousItem.IsBiomeAttuned(sounder, "Swamp", 2));
        Assert.False(OminousItem.IsBiomeAttuned(sounder, "Mountain", 3));
        OminousItem.AttuneBiome(sounder, "Mountain", 3);
        Assert.Equal(3, sounder.m_quality);
        Assert.True(OminousItem.IsBiomeAttuned(sounder, "Mountain", 3));
        OminousItem.AttuneBiome(sounder, "Swamp", 2);
        Assert.Equal(3, sounder.m_quality);

        // An item carrying only an Ominous_Plains key counts as attuned to the tier-3 Mountain but
        // not the tier-5 Mistlands, and a null item is never attuned.
        var keyed = new ItemDrop.ItemData { m_customData = new Dictionary<string, string> { ["Ominous_Plains"] = "true" } };
        Assert.True(OminousItem.IsBiomeAttuned(keyed, "Mountain", 3));
        Assert.False(OminousItem.IsBiomeAttuned(keyed, "Mistlands", 5));
        Assert.False(OminousItem.IsBiomeAttuned(null, "Meadows", 1));
    }

    [Fact]
    public void TooltipShowsAttunementsOfTheSounderOnly()
    {
        Start();
        ItemDrop.ItemData sounder = Host.Equip(3);
        string tooltip = ItemDrop.ItemData.GetTooltip(sounder, 3, false, 0f, 1, false);
        // At tier 3 the tooltip gives an 18 m beacon range, marks Mountains as attuned and Plains
        // as locked.
        Assert.Contains("Biome Attunements (Tier 3/6)", tooltip);
        Assert.Contains("Beacon Aura Range:</color> 18m", tooltip);
        Assert.Contains("✓ Mountains", tooltip);
        Assert.Contains("✗ Plains (Locked)", tooltip);

        ItemDrop.ItemData wishbone = ObjectDB.instance.GetItemPrefab("Wishbone").GetComponent<ItemDrop>().m_itemData;
        // Other items keep the plain tooltip: the Wishbone shows only its name token.
        Assert.Equal("$item_wishbone\n", ItemDrop.ItemData.GetTooltip(wishbone, 1, false, 0f, 1, false));
    }

    [Fact]
    public void ShutdownStopsTheEditorAndRemovesThePatch()
    {
        int port = FreePort();
        Start($"EnableWebGui = true\nWebPort = {port}");
        ItemDrop.ItemData sounder = Host.Equip(1);

        // The stub runs OnDestroy at once, so the checks below need no frame.
        Object.Destroy(Host.PluginObject);

        // Back to the plain name and description, so the tooltip patch is gone; the library is
        // emptied and the editor stops.
        Assert.Equal("$item_ominous_radar\n$item_ominous_radar_desc", ItemDrop.ItemData.GetTooltip(sounder, 1, false, 0f, 1, false));
        Assert.Equal(0, OminousPlugin.Library.Loaded);
        Assert.ThrowsAny<HttpRequestException>(() => new HttpClient().GetStringAsync($"http://localhost:{port}/api/config").GetAwaiter().GetResult());
    }
}
