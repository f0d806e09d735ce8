// J15 spells: a block casts a homing bolt that reaches player 2 and lays its curse for its time; spell hands via Mulligan.
using System;
using System.Linq;
using EvtaLix.Effects;
using UnityEngine;
using Xunit;

/// <summary>
/// The shared "Plugin" xUnit collection makes these tests run one after another with the other
/// classes in that collection, never in parallel with them.
/// </summary>
[Collection("Plugin")]
public class J15_SpellTests
{
    // One point without shooting: p2 stands `gap` right of p1, p1 aims at p2 and blocks on the p1Blocks frames,
    // p2 blocks on the p2Blocks frames; look(i) runs before frame i.
    static void Play(Player p1, Player p2, int frames, int[] p1Blocks, int[] p2Blocks = null, Action<int> look = null, float gap = 10f)
    {
        // The callback runs before every frame of the point, so aim and block input are set again
        // each frame rather than once.
        GameRunner.PlayPoint(frames, i =>
        {
            // p2 is placed only on frame 0, so it is free to move or be pushed during the rest of
            // the point.
            if (i == 0) p2.transform.position = p1.transform.position + Vector3.right * gap;
            // Both the mouse position and aimInput point at p2's current position, so the aim
            // follows p2 if it moves.
            Input.mousePosition = Camera.main.WorldToScreenPoint(p2.transform.position);
            p1.data.input.aimInput = (p2.transform.position - p1.transform.position).normalized;
            // Each frame listed in the array gives a one-frame press; an array of one frame gives
            // a single cast.
            p1.data.input.blockHeld = p1Blocks.Contains(i);
            p2.data.input.blockHeld = p2Blocks != null && p2Blocks.Contains(i);
            look?.Invoke(i);
        });
        // Block is released after the point so a press on the last frame cannot carry into a later
        // point or test.
        p1.data.input.blockHeld = p2.data.input.blockHeld = false;
    }

    [Fact]
    public void Stupefy_block_casts_a_bolt_that_stuns_player2_for_its_time()
    {
        var (p1, p2) = Kit.Fresh();
        // The history count taken here is passed to Kit.Errors at the end, so only entries logged
        // during this test are counted.
        int log = Debug.History.Count;
        Kit.Give(p1, "Stupefy");
        // The two "not stunned" flags start true, so the test fails if the callback never reaches
        // frames 12 or 150.
        bool stunnedEarly = true, stunned = false, stunnedAfter = true;
        Play(p1, p2, 160, new[] { 10 }, look: i =>
        {
            if (i == 12) stunnedEarly = p2.data.stunHandler.isStunned;   // the bolt is still on its way
            if (i == 60) stunned = p2.data.stunHandler.isStunned;
            if (i == 150) stunnedAfter = p2.data.stunHandler.isStunned;  // 1 s stun, long over
        });
        Assert.False(stunnedEarly);
        Assert.True(stunned);
        Assert.False(stunnedAfter);
        // Health strictly between 80 and 100 means the bolt did some damage, but less than 20.
        Assert.True(p2.data.health < 100f && p2.data.health > 80f, $"player 2 health {p2.data.health}");
        Assert.Equal(0, Kit.Errors(log));
    }

    [Fact]
    public void A_bolt_that_meets_a_blocking_enemy_fizzles()
    {
        var (p1, p2) = Kit.Fresh();
        Kit.Give(p1, "Stupefy");
        bool stunned = false;
        // p2 blocks on frame 16, six frames after the cast; `|=` records a stun on any frame of
        // the point.
        Play(p1, p2, 90, new[] { 10 }, new[] { 16 }, i => stunned |= p2.data.stunHandler.isStunned);
        Assert.False(stunned);
        // An exact 100 means the bolt dealt no damage at all.
        Assert.Equal(100f, p2.data.health);
    }

    [Fact]
    public void Crucio_stops_player2_blocking_for_3_s_and_Imperio_makes_them_fire()
    {
        var (p1, p2) = Kit.Fresh();
        Kit.Give(p1, "Crucio");
        // blockedInCurse starts true, so skipping frame 92 cannot pass the test by default.
        bool blockedInCurse = true, blockedAfter = false;
        // p2 presses block at 90, inside the curse, and again at 260, after it; each result is
        // read two frames later.
        Play(p1, p2, 280, new[] { 10 }, new[] { 90, 260 }, i =>
        {
            if (i == 92) blockedInCurse = p2.data.block.IsBlocking();
            if (i == 262) blockedAfter = p2.data.block.IsBlocking();
        });
        Assert.False(blockedInCurse);
        Assert.True(blockedAfter);
        Assert.True(p2.data.health < 100f);

        var (q1, q2) = Kit.Fresh();
        Kit.Give(q1, "Imperio");
        int shots = 0;
        // shots keeps the largest number of live projectiles owned by q2 seen on any one frame.
        Play(q1, q2, 150, new[] { 10 }, look: i => shots = Math.Max(shots,
            UnityEngine.Object.FindObjectsOfType<ProjectileHit>().Count(b => b.ownPlayer == q2)));
        Assert.True(shots > 0, "the puppet fires");
    }

    [Fact]
    public void Elder_wand_and_sorting_hat_give_extra_picks_from_spell_only_hands()
    {
        var (p1, p2) = Kit.Fresh();
        int log = Debug.History.Count;
        string[] spells = { "Expelliarmus", "Stupefy", "Depulso", "Confundo", "Incendio", "Sectumsempra", "Avada Kedavra",
            "Protego", "Wingardium Leviosa", "Rictusempra", "Expecto Patronum", "Imperio", "Crucio", "Oppugno",
            "Petrificus Totalus" };
        GameRunner.PickPhase(p =>
        {
            if (p == p1) { Kit.Give(p1, "Elder Wand"); Kit.Give(p1, "Sorting Hat"); }
            if (p == p2) Kit.Give(p2, "Stupefy");
        });
        // The first two cards are Elder Wand and Sorting Hat themselves, so the rest are the extra
        // picks.
        var extra = p1.data.currentCards.Skip(2).Select(c => c.cardName).ToList();
        Assert.Equal(3 + 1, extra.Count);
        Assert.All(extra, n => Assert.Contains(n, spells));
        Assert.Equal(extra.Count, extra.Distinct().Count());              // spells not yet held come first
        // p2 holds exactly its one given card, so the extra picks went only to p1.
        Assert.Equal(new[] { "Stupefy" }, p2.data.currentCards.Select(c => c.cardName));
        Assert.Equal(0, Kit.Errors(log));
    }
}
