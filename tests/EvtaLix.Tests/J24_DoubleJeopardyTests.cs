/*
 * Checks that Double Jeopardy gives the next card picked a second time: each pending copy doubles
 * one later pick, a Double Jeopardy picked while one is pending adds another pending copy instead
 * of being doubled, and when a phase grants several cards the newest is the one doubled.
 */
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Plugin")]
public class J24_DoubleJeopardyTests
{
    static string[] Names(Player p) => p.data.currentCards.Select(c => c.cardName).ToArray();

    /// <summary>
    /// Each call is one full pick phase, and every title is given to p within it in the order
    /// passed.
    /// </summary>
    static void Pick(Player p, params string[] titles) => GameRunner.PickPhase(q => { if (q == p) foreach (string t in titles) Kit.Give(p, t); });

    [Fact]
    public void Double_jeopardy_gives_the_next_card_picked_a_second_time_and_only_that_one()
    {
        var (a, b) = Kit.Fresh();
        int from = Debug.History.Count;
        Pick(a, "Double Jeopardy");
        Assert.Equal(new[] { "Double Jeopardy" }, Names(a));
        Pick(a, "Tortoise");
        Pick(a, "Rat");
        Assert.Equal(new[] { "Double Jeopardy", "Tortoise", "Tortoise", "Rat" }, Names(a));
        Assert.Empty(b.data.currentCards);
        Assert.Equal(0, Kit.Errors(from));
    }

    [Fact]
    public void Each_jeopardy_doubles_one_later_pick_a_jeopardy_picked_while_pending_is_not_doubled()
    {
        var (a, _) = Kit.Fresh();
        Pick(a, "Double Jeopardy");
        Pick(a, "Double Jeopardy");                   // not the doubled card: it adds a second pending copy
        Pick(a, "Tortoise");
        Pick(a, "Rat");
        Pick(a, "Gremlin");
        // The two pending copies double Tortoise and Rat in turn, and none is left for Gremlin.
        Assert.Equal(new[] { "Double Jeopardy", "Double Jeopardy", "Tortoise", "Tortoise", "Rat", "Rat", "Gremlin" }, Names(a));

        // A pick phase granting several cards at once doubles the newest one.
        (a, _) = Kit.Fresh();
        Pick(a, "Double Jeopardy");
        Pick(a, "Tortoise", "Rat");
        Assert.Equal(new[] { "Double Jeopardy", "Tortoise", "Rat", "Rat" }, Names(a));
    }
}
