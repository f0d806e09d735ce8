/*
 * After the plugin has loaded, checks that it builds 246 cards with distinct names, all with art
 * and at least one Legendary, that Kit.Errors finds no errors in the load log up to
 * PluginFixture.LoadLogEnd, that at least one Harmony patch is owned by the plugin's ModId, and
 * that the config file under BepInEx/config holds the Banana Bomb key and the 0.6 sound volume.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using Xunit;

[Collection("Plugin")]
public class J01_LoadTests
{
    [Fact]
    public void Load_builds_every_card_once_with_art_applies_patches_and_writes_settings()
    {
        var cards = Program.PluginCards();
        Assert.Equal(246, cards.Count);
        Assert.Equal(cards.Count, cards.Select(c => c.cardName).Distinct().Count());
        Assert.All(cards, c => Assert.NotNull(c.cardArt));
        Assert.Contains(cards, c => Program.RarityName(c.rarity) == "Legendary");
        Assert.Equal(0, Kit.Errors(0, PluginFixture.LoadLogEnd));
        Assert.Contains(Harmony.GetAllPatchedMethods(), m => Harmony.GetPatchInfo(m).Owners.Contains(EvtaLix.Plugin.ModId));
        string cfg = File.ReadAllText(Path.Combine("BepInEx", "config", EvtaLix.Plugin.ModId + ".cfg"));
        Assert.Contains("Banana Bomb key = R", cfg);
        Assert.Contains("Sound volume = 0.6", cfg);
    }
}
