/*
 * Checks how a shown card follows the five "Card Visuals" switches. Shown builds an active copy of
 * a card prefab as CardChoice would; the helpers then read its named child parts (active state,
 * Image tint, the name text's vertex gradient, the brightest Zen_Twinkle alpha). A legendary card
 * starts with its art, Zen background and fade, a lavender frame, a gradient name and a shine,
 * with the stock particle system hidden; the master switch strips all but the art and turning it
 * back on restores them. Each finer switch works alone: animations also need the background, the
 * name look follows only the font switch, and the artwork depends on nothing else. Every changed
 * setting takes effect within two frames.
 */
using System;
using System.Linq;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Plugin")]
public class J04_CardVisualsTests
{
    /// <summary>
    /// Bind hands back the plugin's existing entry for the key, so setting Value here changes the
    /// live setting.
    /// </summary>
    static ConfigEntry<bool> Visual(string key) => UnityEngine.Object.FindObjectOfType<EvtaLix.Plugin>().Config.Bind("Card Visuals", key, true);
    static readonly string[] Keys = { "All custom card visuals", "Custom card font", "Card background", "Card animations", "Card artwork" };

    // An active copy of a card, as CardChoice spawns one, with its frame built.
    static GameObject Shown(string title)
    {
        Kit.Fresh();
        GameObject copy = UnityEngine.Object.Instantiate(Kit.Card(title).gameObject);
        copy.SetActive(true);
        EngineLoop.Step(2);
        return copy;
    }

    /// <summary>
    /// Searches inactive children too, since switched-off parts are exactly what the tests look
    /// for; First throws when no part has the name.
    /// </summary>
    static Transform Part(GameObject card, string name) => card.GetComponentsInChildren<Transform>(true).First(t => t.name == name);
    static bool On(GameObject card, string name) => Part(card, name).gameObject.activeSelf;
    static Color Tint(GameObject card, string name) => Part(card, name).GetComponent<Image>().color;
    /// <summary>
    /// The custom name look is detected by the vertex gradient on the name's TextMeshPro text.
    /// </summary>
    static bool Chrome(GameObject card) => Part(card, "Text_Name").GetComponent<TextMeshProUGUI>().enableVertexGradient;
    /// <summary>
    /// A card can hold several Zen_Twinkle images; the brightest one decides, and Max throws if
    /// there are none.
    /// </summary>
    static float Shine(GameObject card) => card.GetComponentsInChildren<Image>(true).Where(i => i.name == "Zen_Twinkle").Max(i => i.color.a);

    static void With(GameObject card, Action body)
    {
        try { body(); }
        finally { foreach (string k in Keys) Visual(k).Value = true; UnityEngine.Object.Destroy(card); EngineLoop.Step(1); }
    }

    [Fact]
    public void A_shown_card_has_its_art_background_frame_name_look_and_shine_and_loses_them_when_turned_off()
    {
        GameObject card = Shown("Bulber");
        With(card, () =>
        {
            Assert.True(On(card, "C_Card_Bulber"));
            Assert.True(On(card, "Zen_LegendaryBg"));
            Assert.True(On(card, "Zen_LegendaryFade"));
            Assert.False(On(card, "UI_ParticleSystem"));
            Assert.Equal(new Color(0.8f, 0.81f, 0.98f, 1f), Tint(card, "FRAME"));   // lavender
            Assert.True(Chrome(card));
            // Selecting the card starts the shine; its alpha changes over time, so the loop keeps
            // the highest value seen over 90 frames and needs it above 0.3.
            card.GetComponentInChildren<CardVisuals>().ChangeSelected(true);
            float shine = 0f;
            for (int i = 0; i < 90; i++) { EngineLoop.Step(1); shine = Mathf.Max(shine, Shine(card)); }
            Assert.True(shine > 0.3f, "shine " + shine);

            Visual("All custom card visuals").Value = false;
            EngineLoop.Step(2);
            Assert.False(On(card, "Zen_LegendaryBg"));
            Assert.False(On(card, "Zen_Twinkle"));
            // With the custom visuals off, the card's stock particle system is active again and
            // the frame and art tints fall back to white.
            Assert.True(On(card, "UI_ParticleSystem"));
            Assert.Equal(Color.white, Tint(card, "FRAME"));
            Assert.Equal(Color.white, Tint(card, "Art"));
            Assert.False(Chrome(card));
            Assert.True(On(card, "C_Card_Bulber"));   // artwork has its own switch

            Visual("All custom card visuals").Value = true;
            EngineLoop.Step(2);
            Assert.True(On(card, "Zen_LegendaryBg"));
            Assert.True(Chrome(card));
        });
    }

    // Each part follows its own switch: animations need the background, the name look only the
    // font, the artwork nothing else.
    [Fact]
    public void Each_part_follows_its_own_setting()
    {
        GameObject card = Shown("Honk");
        With(card, () =>
        {
            // Background off also hides Zen_Twinkle even though "Card animations" stays true,
            // while the gradient name stays on.
            Visual("Card background").Value = false;
            EngineLoop.Step(2);
            Assert.True(Visual("Card animations").Value);
            Assert.False(On(card, "Zen_Twinkle"));
            Assert.False(On(card, "Zen_LegendaryBg"));
            Assert.True(Chrome(card));
            Visual("Card background").Value = true;

            // Animations off hides only the twinkle and keeps the background; font off removes the
            // gradient on its own.
            Visual("Card animations").Value = false;
            Visual("Custom card font").Value = false;
            EngineLoop.Step(2);
            Assert.False(On(card, "Zen_Twinkle"));
            Assert.True(On(card, "Zen_LegendaryBg"));
            Assert.False(Chrome(card));

            Visual("Card artwork").Value = false;
            EngineLoop.Step(2);
            Assert.False(On(card, "C_Card_Honk"));
            Assert.True(On(card, "Zen_LegendaryBg"));
            Visual("Card artwork").Value = true;
            EngineLoop.Step(2);
            Assert.True(On(card, "C_Card_Honk"));
        });
    }
}
