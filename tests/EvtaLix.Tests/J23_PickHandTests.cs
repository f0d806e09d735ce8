/*
 * Checks cards that change what the pick phase offers: the gems and Black Market narrow a hand to
 * one rarity, Mulligan adds a free pick, Mirror Match offers the enemy's cards, Card Shark offers
 * again the cards passed over, and Good Boy and Good Girl give the round winner extra picks. Hands
 * watches CardChoice's spawned cards on every fixed frame of a phase and records each new hand, so
 * a test can compare what was shown with what landed in currentCards.
 * CardChoice.instance.hostPickIndex chooses which shown card the host takes; Hands sets it back to
 * 0 on return, so a test sets it just before the phase it steers.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Plugin")]
public class J23_PickHandTests
{
    // Every hand CardChoice offers during the phase, in order (as the picker sees it).
    static List<CardInfo[]> Hands(System.Action phase)
    {
        var hands = new List<CardInfo[]>();
        PhaseHands.During(i =>
        {
            // Null slots are dropped, and sourceCard maps each spawned object back to its card
            // asset, which is what currentCards holds and what the asserts compare against.
            var shown = CardChoice.instance.spawnedCards.Where(c => c != null).Select(c => c.GetComponent<CardInfo>().sourceCard).ToArray();
            // A hand is recorded only when it differs from the last one, so a hand that stays up
            // for many frames counts once; two identical hands in a row would merge into one
            // entry.
            if (shown.Length > 0 && (hands.Count == 0 || !hands.Last().SequenceEqual(shown))) hands.Add(shown);
        }, phase);
        // Resetting here keeps an index set for one test from steering the picks of later phases.
        CardChoice.instance.hostPickIndex = 0;
        return hands;
    }

    static List<CardInfo[]> PickWith(Player p, params string[] titles) =>
        Hands(() => GameRunner.PickPhase(q => { if (q == p) foreach (string t in titles) Kit.Give(p, t); }));

    [Fact]
    public void Rare_gem_gives_an_extra_pick_from_a_hand_of_rare_cards_only()
    {
        var (a, b) = Kit.Fresh();
        int from = Debug.History.Count;
        // The host takes the third card shown, so the assert below can tell the gem's pick apart
        // from the first card of the hand.
        CardChoice.instance.hostPickIndex = 2;
        var hands = PickWith(a, "Rare Gem");
        Assert.Equal(5, hands[0].Length);
        Assert.All(hands[0], c => Assert.Equal(CardInfo.Rarity.Rare, c.rarity));
        Assert.Equal(hands[0][2], a.data.currentCards[1]);
        Assert.Empty(b.data.currentCards);
        Assert.Equal(0, Kit.Errors(from));
    }

    [Fact]
    public void Each_gem_restricts_its_hand_to_its_rarity_and_mulligan_gives_a_free_extra_pick()
    {
        // Black Market is checked the same way as a gem, with Legendary as its rarity.
        foreach (var (card, rarity) in new[] { ("Exotic Gem", "Exotic"), ("Epic Gem", "Epic"), ("Black Market", "Legendary") })
        {
            var (a, _) = Kit.Fresh();
            var hands = PickWith(a, card);
            Assert.NotEmpty(hands[0]);
            Assert.All(hands[0], c => Assert.Equal(rarity, Program.RarityName(c.rarity)));
            Assert.Equal(hands[0][0], a.data.currentCards[1]);
        }
        // The restriction ends with the extra pick: the next normal pick draws other rarities again.
        var next = Hands(() => GameRunner.PickPhase());
        Assert.Contains(next.SelectMany(h => h), c => Program.RarityName(c.rarity) != "Legendary");

        var (m, _) = Kit.Fresh();
        var any = PickWith(m, "Mulligan");
        Assert.Equal(5, any[0].Length);
        Assert.Equal(any[0][0], m.data.currentCards[1]);
    }

    [Fact]
    public void Mirror_match_offers_the_enemies_cards_and_card_shark_the_cards_passed_over()
    {
        var (a, b) = Kit.Fresh();
        Kit.Give(b, "Rat"); Kit.Give(b, "Tortoise"); Kit.Give(b, "Double Jeopardy");
        CardChoice.instance.hostPickIndex = 0;
        var hands = PickWith(a, "Mirror Match");
        // Only the first two shown cards are compared, sorted by name, because their order within
        // the hand is not what is checked.
        var enemy = hands[0].Take(2).Select(c => c.cardName).OrderBy(n => n);
        Assert.Equal(new[] { "Rat", "Tortoise" }, enemy);                       // pick-phase cards are left out
        Assert.Contains(a.data.currentCards[1].cardName, new[] { "Rat", "Tortoise" });

        // Card Shark, drawing from plain stat cards only (no card that grants picks or cards of its own).
        (a, b) = Kit.Fresh();
        CardInfo[] pool = CardChoice.instance.cards;
        // The pool is cut to ten plain stat cards and restored in finally, so no drawn card can
        // grant picks or cards and add hands of its own.
        CardChoice.instance.cards = new[] { "Nifty Fifty", "Rat", "Tortoise", "Gremlin", "Thiccums", "Osiris", "Iron Wall", "Top Up", "Ozempic", "Nap Time" }.Select(Kit.Card).ToArray();
        try
        {
            GameRunner.PickPhase(q => { if (q == a) Kit.Give(a, "Card Shark"); });   // the pick that brings it makes no hand
            // With index 1 the host passes over every other card of the first hand; those are the
            // cards Card Shark must offer next.
            CardChoice.instance.hostPickIndex = 1;
            // The extra pick is run for a inside the phase, giving a normal hand followed by Card
            // Shark's hand.
            hands = Hands(() => GameRunner.PickPhase(q => { if (q == a) GameRunner.Run(CardChoice.instance.DoPick(1, a.playerID, PickerType.Player)); }));
        }
        finally { CardChoice.instance.cards = pool; }
        // passed is the first hand without the card taken; the second hand must start with it in
        // the same order, and a keeps the card at index 1 of each hand.
        var passed = hands[0].Where((c, i) => i != 1).Select(c => c.cardName).ToArray();
        Assert.Equal(2, hands.Count);
        Assert.Equal(passed, hands[1].Take(passed.Length).Select(c => c.cardName));
        Assert.Equal(new[] { hands[0][1], hands[1][1] }, a.data.currentCards.Skip(1));
    }

    [Fact]
    public void Good_boy_and_girl_give_the_round_winner_extra_picks_of_common_then_uncommon_vanilla_cards_and_the_loser_none()
    {
        var (a, b) = Kit.Fresh();
        int from = Debug.History.Count;
        GameRunner.PickPhase(q => { if (q == a) { Kit.Give(a, "Good Boy"); Kit.Give(a, "Good Girl"); } if (q == b) Kit.Give(b, "Good Boy"); });
        // The point is played so that GetRoundWinners reports only 0, which makes a the winner the
        // Good cards reward.
        GameRunner.PlayPoint(30, i => { if (i == 5) b.data.healthHandler.CallTakeDamage(Vector2.up * 40f, b.transform.position, null, a); });
        GameRunner.EndRound();
        Assert.Equal(new[] { 0 }, GameRunner.Handler.GetRoundWinners());
        var hands = Hands(() => GameRunner.PickPhase(q => { }));
        Assert.Equal(2, hands.Count);
        Assert.All(hands[0], c => Assert.True(c.rarity == CardInfo.Rarity.Common && GameRunner.VanillaCards.ContainsValue(c), c.cardName));
        Assert.All(hands[1], c => Assert.True(c.rarity == CardInfo.Rarity.Uncommon && GameRunner.VanillaCards.ContainsValue(c), c.cardName));
        // a holds Good Boy, Good Girl, then one Common and one Uncommon from the two extra picks,
        // while b's Good Boy gives the loser nothing.
        Assert.Equal(4, a.data.currentCards.Count);
        Assert.Equal(CardInfo.Rarity.Uncommon, a.data.currentCards[3].rarity);
        Assert.Single(b.data.currentCards);
        // Only the first pick phase after a round end grants it.
        GameRunner.PickPhase(q => { });
        Assert.Equal(4, a.data.currentCards.Count);
        Assert.Equal(0, Kit.Errors(from));
    }
}
