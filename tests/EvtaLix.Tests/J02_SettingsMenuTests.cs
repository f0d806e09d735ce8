/*
 * Drives the plugin's settings menu registered with Unbound as "EvtaLix": moving the volume slider
 * and two toggles must write the matching config entries and the .cfg file, and config values
 * changed elsewhere must show up on the controls once the menu is opened again. The slider works
 * in percent while the config stores a fraction, so 75 on the slider is saved as 0.75, and a
 * stored 0.3 shows as 30. The finally block puts every entry back to its default and hides the
 * menu, so later tests in the "Plugin" collection start from the defaults.
 */
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using UnboundLib;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Plugin")]
public class J02_SettingsMenuTests
{
    static ConfigFile Config => Object.FindObjectOfType<EvtaLix.Plugin>().Config;
    /// <summary>
    /// Bind returns the entry the plugin already bound under this section and key, so the true
    /// passed here is only a default and the test reads and writes the plugin's live values.
    /// </summary>
    static ConfigEntry<bool> Visual(string key) => Config.Bind("Card Visuals", key, true);
    static ConfigEntry<float> Volume => Config.Bind("Audio", "Sound volume", 0.6f);
    /// <summary>
    /// Order matters: the test expects the menu's toggles in this order, labelled with these keys
    /// in capitals, and indexes them by position.
    /// </summary>
    static readonly string[] Keys = { "All custom card visuals", "Custom card font", "Card background", "Card animations", "Card artwork" };

    [Fact]
    public void Slider_and_toggles_save_the_settings_and_reopening_shows_the_stored_values()
    {
        Kit.Fresh();
        GameObject menu = Unbound.menus.Single(m => m.name == "EvtaLix").menu;
        Slider slider = menu.GetComponentInChildren<Slider>(true);
        Toggle[] toggles = menu.GetComponentsInChildren<Toggle>(true);
        Assert.Equal(Keys.Select(k => k.ToUpper()), toggles.Select(t => t.GetComponentInChildren<Text>(true).text));
        try
        {
            slider.value = 75f;
            toggles[0].isOn = false;
            // Toggle 3 is "Card animations"; it is still off when the menu reopens, which is why
            // the fourth expected value on the reopened menu is false.
            toggles[3].isOn = false;
            Assert.Equal(0.75f, Volume.Value, 3);
            Assert.False(Visual("All custom card visuals").Value);
            Assert.False(Visual("Card animations").Value);
            Assert.True(Visual("Custom card font").Value);
            string cfg = File.ReadAllText(Config.ConfigFilePath);
            Assert.Contains("Sound volume = 0.75", cfg);
            Assert.Contains("All custom card visuals = false", cfg);
            Assert.Contains("Card animations = false", cfg);

            // Changed elsewhere (the file, other code): the menu shows the stored values when it opens again.
            Volume.Value = 0.3f;
            Visual("All custom card visuals").Value = true;
            Visual("Card artwork").Value = false;
            // Opening the menu again makes it re-read the stored values: 0.3 puts the slider at
            // 30, and the five toggles read true, true, true, false (animations, left off above),
            // false (artwork, set just before).
            Unbound.OpenMenu("EvtaLix");
            Assert.Equal(30f, slider.value);
            Assert.Equal(new[] { true, true, true, false, false }, toggles.Select(t => t.isOn));
            Assert.Equal(0.3f, Volume.Value, 3);
        }
        finally
        {
            Volume.Value = 0.6f;
            foreach (string k in Keys) Visual(k).Value = true;
            // OpenMenu returns the menu's GameObject; deactivating it closes the menu again.
            Unbound.OpenMenu("EvtaLix").SetActive(false);
        }
    }
}
