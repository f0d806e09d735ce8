/*
 * Exercises the Zen category in Unbound's card-toggle menu: its category button must reveal three
 * group buttons (Standard, Spells, Summons), a group button must filter the card grid to that
 * group, and a group's toggle must switch every card of the group and drop them from CardChoice's
 * draw pool. While a game is running the group toggles must change no card and snap back, and
 * turning a group on must turn a switched-off Zen category back on. WithMenu gives each test a
 * fresh, ended game with the menu open and afterwards re-enables every card and the Zen flag,
 * restores the draw pool and closes the menu, so a failed assertion leaves no cards switched off.
 */
using System;
using System.Linq;
using TMPro;
using UnboundLib.Utils;
using UnboundLib.Utils.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Plugin")]
public class J03_ToggleMenuTests
{
    /// <summary>
    /// The container under the menu canvas that holds one button per category, plus the Zen group
    /// buttons named ZenSub_*.
    /// </summary>
    static Transform Buttons => ToggleCardsMenuHandler.cardMenuCanvas.transform.Find("CardMenu/Top/Categories/ButtonsScroll/Viewport/Content");

    static void WithMenu(Action<Transform> body)
    {
        Kit.Fresh();
        // The game is ended first so GameManager is not playing; otherwise the group toggles would
        // be locked as the second test shows.
        GameRunner.EndGame();
        // Keep the draw pool array so it can be put back, since switching cards off removes them
        // from CardChoice.instance.cards.
        CardInfo[] drawable = CardChoice.instance.cards;
        ToggleCardsMenuHandler.Open();
        // 180 frames give the menu time to build its buttons and card grids before the body looks
        // them up by path.
        EngineLoop.Step(180);
        try { body(Buttons); }
        finally
        {
            foreach (Card c in CardManager.cards.Values) c.enabled = true;
            if (CardManager.TryGetCategoryFlag("Zen", out var flag)) flag.Value = true;
            CardChoice.instance.cards = drawable;
            ToggleCardsMenuHandler.Close();
        }
    }

    /// <summary>
    /// Whether the toggle menu's Card entry for this title is enabled; Single throws if no entry,
    /// or more than one, holds that card.
    /// </summary>
    static bool On(string title) => CardManager.cards.Values.Single(c => c.cardInfo == Kit.Card(title)).enabled;

    [Fact]
    public void Zen_category_gets_group_buttons_that_filter_and_switch_their_cards()
    {
        WithMenu(buttons =>
        {
            buttons.Find("Zen").GetComponent<Button>().onClick.Invoke();
            Transform spells = buttons.Find("ZenSub_Spells");
            Assert.All(new[] { "ZenSub_Standard", "ZenSub_Spells", "ZenSub_Summons" }, n => Assert.True(buttons.Find(n).gameObject.activeSelf));

            // Selecting Spells leaves only spell cards active in the Zen grid: spells such as
            // Stupefy stay shown and Bulber is hidden.
            spells.GetComponent<Button>().onClick.Invoke();
            Transform grid = ToggleCardsMenuHandler.cardMenuCanvas.transform.Find("CardMenu/CardScrolls/Zen/Viewport/Content");
            var shown = Enumerable.Range(0, grid.childCount).Select(grid.GetChild).Where(t => t.gameObject.activeSelf).Select(t => t.name).ToList();
            Assert.Contains("Stupefy", shown);
            Assert.Contains("Sorting Hat", shown);
            Assert.Contains("Petrificus Totalus", shown);
            Assert.DoesNotContain("Bulber", shown);

            // Switching Spells off disables spells only; Bulber (Standard) and Baby Dragon
            // (Summons) stay on.
            spells.GetComponentInChildren<Toggle>(true).isOn = false;
            Assert.False(On("Stupefy"));
            Assert.False(On("Elder Wand"));
            Assert.True(On("Bulber"));
            Assert.True(On("Baby Dragon"));
            Assert.DoesNotContain(Kit.Card("Stupefy"), CardChoice.instance.cards);

            buttons.Find("ZenSub_Summons").GetComponentInChildren<Toggle>(true).isOn = false;
            Assert.False(On("Summons"));
            Assert.False(On("Baby Dragon"));
            // Turning Spells back on restores its cards without touching Summons, so the groups
            // switch independently.
            spells.GetComponentInChildren<Toggle>(true).isOn = true;
            Assert.True(On("Stupefy"));
            Assert.False(On("Baby Dragon"));
        });
    }

    // While a game is on, the group toggles change nothing and snap back to the cards' state;
    // turning a group on while Zen's whole category is off turns the category back on.
    [Fact]
    public void Group_toggles_are_locked_mid_game_and_turn_the_category_back_on()
    {
        WithMenu(buttons =>
        {
            Toggle standard = buttons.Find("ZenSub_Standard").GetComponentInChildren<Toggle>(true);
            // The toggle is flipped only while isPlaying is true; after the flag is cleared the
            // card must still be on and the toggle back on.
            GameManager.instance.isPlaying = true;
            standard.isOn = false;
            GameManager.instance.isPlaying = false;
            Assert.True(On("Bulber"));
            Assert.True(standard.isOn);

            Toggle zen = buttons.Find("Zen").GetComponentInChildren<Toggle>(true);
            zen.isOn = false;
            // The 30 frames let the group toggles follow the category: with Zen off, Bulber is off
            // and the Standard toggle reads off.
            EngineLoop.Step(30);
            Assert.False(On("Bulber"));
            Assert.False(standard.isOn);
            standard.isOn = true;
            Assert.True(On("Bulber"));
            Assert.True(zen.isOn);
            Assert.True(CardManager.TryGetCategoryFlag("Zen", out var flag) && flag.Value);
        });
    }
}
