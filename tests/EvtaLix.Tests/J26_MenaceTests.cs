/*
 * Checks Menace's vote: the holder picks one of seven stats on an IMGUI panel, that stat is reset
 * on each opponent, and the holder and teammates keep theirs; an unanswered vote resets one random
 * stat after thirty seconds. Stats moves all seven stats away from their defaults, and Reset
 * reports them in the same order as the panel's options, so option i lines up with flag i.
 */
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Plugin")]
public class J26_MenaceTests
{
    // The vote's button i, as the IMGUI panel lays them out (360 wide, centred, 7 rows of 40 + 6).
    static Event ClickOption(int i) => new Event { type = EventType.MouseDown, mousePosition = new Vector2(960f, (1080f - 418f) / 2f + 96f + i * 46f) };

    static void Stats(Player p)
    {
        p.data.block.additionalBlocks = 2;
        p.data.weaponHandler.gun.reflects = 3;
        p.data.stats.secondsToTakeDamageOver = 2f;
        p.data.stats.lifeSteal = 0.5f;
        p.data.stats.regen = 4f;
        p.data.stats.respawns = 1;
        p.data.stats.sizeMultiplier = 1.5f;
    }

    static bool[] Reset(Player p) => new[]
    {
        p.data.block.additionalBlocks == 0, p.data.weaponHandler.gun.reflects == 0, p.data.stats.secondsToTakeDamageOver == 0f,
        p.data.stats.lifeSteal == 0f, p.data.stats.regen == 0f, p.data.stats.respawns == 0, p.data.stats.sizeMultiplier == 1f,
    };

    [Fact]
    public void Menace_resets_the_chosen_stat_on_every_opponent_only()
    {
        var (a, b) = Kit.Fresh();
        Player c = GameRunner.MakePlayer(1), mate = GameRunner.MakePlayer(0);
        int from = Debug.History.Count;
        foreach (Player p in new[] { a, b, c, mate }) Stats(p);
        float start = Time.time;
        // ClickOption(3) lands at y = 331 + 96 + 3 × 46 = 565, the fourth button of the panel.
        PhaseHands.During(i => { if (i == 10) Event.current = ClickOption(3); },      // "Reset Lifesteal"
            () => GameRunner.PickPhase(q => { if (q == a) Kit.Give(a, "Menace"); }));
        // The click ends the vote at once instead of at the thirty-second timer.
        Assert.True(Time.time - start < 3f);
        Assert.Equal(new[] { false, false, false, true, false, false, false }, Reset(b));
        Assert.Equal(new[] { false, false, false, true, false, false, false }, Reset(c));
        Assert.Equal(0.5f, a.data.stats.lifeSteal);
        Assert.Equal(0.5f, mate.data.stats.lifeSteal);
        Assert.Equal(0, Kit.Errors(from));
    }

    [Fact]
    public void Without_a_choice_the_timer_resets_one_random_stat_after_thirty_seconds_once_per_copy()
    {
        var (a, b) = Kit.Fresh();
        Stats(b);
        float start = Time.time;
        GameRunner.PickPhase(q => { if (q == a) Kit.Give(a, "Menace"); });
        // With no click the vote waits out its timer, then exactly one of b's seven stats is back
        // at its default.
        Assert.InRange(Time.time - start, 30f, 32f);
        Assert.Equal(1, Reset(b).Count(r => r));

        // The same copy opens no second vote in the next pick phase; a second copy opens one.
        Stats(b);
        start = Time.time;
        GameRunner.PickPhase(q => { });
        // The phase ends quickly, showing that the copy already held opened no second vote.
        Assert.True(Time.time - start < 3f);
        Assert.Equal(0, Reset(b).Count(r => r));
        PhaseHands.During(i => { if (i == 10) Event.current = ClickOption(6); },      // "Reset Size"
            () => GameRunner.PickPhase(q => { if (q == a) Kit.Give(a, "Menace"); }));
        Assert.Equal(1f, b.data.stats.sizeMultiplier);
    }
}
