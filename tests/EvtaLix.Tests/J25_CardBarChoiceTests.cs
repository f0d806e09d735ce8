/*
 * Checks the cards whose effect waits for a click on a card bar: Shredder deletes an enemy card,
 * Identity Theft moves it, Pickpocket copies it and Prestige trades two of the holder's own cards
 * for a Legendary. Play builds the same two hands each time, runs the pick phase with a scripted
 * input callback, then steps 30 more frames before the asserts read the result. Click sends a
 * pointer click to one square of a player's bar, indexed in the order the cards were given.
 */
using System;
using System.Linq;
using ModdingUtils.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

[Collection("Plugin")]
public class J25_CardBarChoiceTests
{
    static string[] Names(Player p) => p.data.currentCards.Select(c => c.cardName).ToArray();

    // A click on the square of the bar (what the UI's pointer does).
    static void Click(Player barOwner, int index) =>
        ExecuteEvents.Execute(CardBarUtils.instance.GetCardBarSquares(barOwner.playerID)[index], new PointerEventData(null), ExecuteEvents.pointerClickHandler);

    // a holds Rat, Tortoise (or `second`), Gremlin; b holds Nifty Fifty, Honk, Thiccums; a picks the card, then its hands act.
    static (Player, Player) Play(string card, Action<Player, Player, int> hands, string second = "Tortoise")
    {
        var (a, b) = Kit.Fresh();
        Kit.Give(b, "Nifty Fifty"); Kit.Give(b, "Honk"); Kit.Give(b, "Thiccums");
        Kit.Give(a, "Rat"); Kit.Give(a, second); Kit.Give(a, "Gremlin");
        PhaseHands.During(i => hands(a, b, i), () => GameRunner.PickPhase(q => { if (q == a) Kit.Give(a, card); }));
        EngineLoop.Step(30);
        return (a, b);
    }

    [Fact]
    public void Shredder_deletes_the_enemy_card_clicked_and_undoes_its_stats()
    {
        int from = Debug.History.Count;
        // Square 2 of b's bar is Thiccums, the third card given to b.
        var (a, b) = Play("Shredder", (a, b, i) => { if (i == 10) Click(b, 2); });
        Assert.Equal(new[] { "Nifty Fifty", "HONK" }, Names(b));
        Assert.Equal(1f, b.data.stats.sizeMultiplier, 3);          // Thiccums' size is gone
        Assert.Equal(150f, b.data.maxHealth, 1);                    // only Nifty Fifty's +50 is left
        Assert.Equal(2, CardBarUtils.instance.GetCardBarSquares(b.playerID).Length);
        // a keeps its three cards plus Shredder; the deleted card goes to no one.
        Assert.Equal(4, a.data.currentCards.Count);
        Assert.Equal(0, Kit.Errors(from));
    }

    [Fact]
    public void Identity_theft_moves_the_card_pickpocket_copies_it_and_prestige_trades_two_own_cards_for_a_legendary()
    {
        var (a, b) = Play("Identity Theft", (a, b, i) => { if (i == 10) Click(b, 1); });
        Assert.Equal(new[] { "Nifty Fifty", "Thiccums" }, Names(b));
        Assert.Equal("HONK", a.data.currentCards.Last().cardName);

        (a, b) = Play("Pickpocket", (a, b, i) => { if (i == 10) { Click(a, 0); Click(b, 1); } });   // own bar: ignored
        // The click on a's own bar did nothing, while the click on b's square 1 copied HONK to a
        // and left b's hand whole.
        Assert.Equal(new[] { "Nifty Fifty", "HONK", "Thiccums" }, Names(b));
        Assert.Equal(new[] { "Rat", "Tortoise", "Gremlin", "Pickpocket", "HONK" }, Names(a));

        (a, b) = Play("Prestige", (a, b, i) =>
        {
            if (i == 10) { Click(a, 3); Click(a, 0); Click(a, 0); Click(a, 0); }   // the Prestige card: ignored; Rat picked, unpicked, picked
            // A second own card two frames later completes the pair, so Rat and Gremlin are traded
            // and Tortoise moves to the front.
            if (i == 12) Click(a, 2);
        });
        Assert.Equal(new[] { "Tortoise", "Prestige" }, Names(a).Take(2));
        Assert.Equal("Legendary", Program.RarityName(a.data.currentCards[2].rarity));

        (a, b) = Play("Prestige", (a, b, i) => { if (i == 10) { Click(a, 0); Click(a, 1); } }, second: "Rat");   // both copies of Rat
        // With Rat held twice, squares 0 and 1 are both Rat and both are traded, so Gremlin moves
        // to the front.
        Assert.Equal(new[] { "Gremlin", "Prestige" }, Names(a).Take(2));
        Assert.Equal("Legendary", Program.RarityName(a.data.currentCards[2].rarity));
    }

    [Fact]
    public void Escape_skips_the_choice_and_the_time_limit_ends_it()
    {
        float start = Time.time;
        // Escape held on frame 10 ends the choice long before its time limit, and b keeps all
        // three cards.
        var (a, b) = Play("Shredder", (a, b, i) => Input.SetKey(KeyCode.Escape, i == 10));
        Assert.InRange(Time.time - start, 0f, 3f);
        Assert.Equal(3, b.data.currentCards.Count);

        start = Time.time;
        (a, b) = Play("Prestige", (a, b, i) => { });
        // With no input the choice runs to its time limit of at least 45 seconds before Prestige
        // trades anything.
        Assert.True(Time.time - start >= 45f);
        Assert.Single(Names(a).Take(2).Intersect(new[] { "Rat", "Tortoise", "Gremlin" }));   // two random own cards traded on time-out
        Assert.Equal("Prestige", Names(a)[1]);
        Assert.Equal("Legendary", Program.RarityName(a.data.currentCards[2].rarity));
        Assert.Equal(3, b.data.currentCards.Count);
    }
}
