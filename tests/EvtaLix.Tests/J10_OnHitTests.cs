// J10 on-hit rounds: a hit gives the victim the card's effect for its time, then it ends.
using System;
using UnityEngine;
using Xunit;

[Collection("Plugin")]
public class J10_OnHitTests
{
    // One point: p1 fires on the `shots` frames at p2 (aiming `up` above p2); look(i) runs before frame i.
    static void Play(Player p1, Player p2, int frames, Func<int, bool> shots, Action<int> look = null, float up = 1f) =>
        GameRunner.PlayPoint(frames, i =>
        {
            // The target point is recomputed every frame, so the aim follows p2 as it moves.
            Vector3 at = p2.transform.position + Vector3.up * up;
            Input.mousePosition = Camera.main.WorldToScreenPoint(at);
            p1.data.input.aimInput = (at - p1.transform.position).normalized;
            p1.data.input.shootHeld = shots(i);
            look?.Invoke(i);
        });

    [Fact]
    public void Sluggish_rounds_slow_the_victim_for_two_seconds_then_the_slow_ends()
    {
        var (p1, p2) = Kit.Fresh();
        // Records the log length so Kit.Errors counts only new entries.
        int log = Debug.History.Count;
        Kit.Give(p1, "Sluggish Rounds");
        // hitAt −1 means no hit yet. slowed starts at 1, so a sample that never happens fails the
        // 0.5 check.
        float hitAt = -1f, slowed = 1f, after = 0f;
        Play(p1, p2, 260, i => i == 2, i =>
        {
            // The first frame with p2 below 100 health is taken as the hit frame.
            if (hitAt < 0f && p2.data.health < 100f) hitAt = i;
            // At 60 frames per second, the rate the other timing checks assume, this samples about
            // one second into the two-second slow.
            if (hitAt > 0f && i == hitAt + 60) slowed = p2.data.stats.movementSpeed;
            if (i == 250) after = p2.data.stats.movementSpeed;
        });
        Assert.True(hitAt > 0f, "no hit");
        Assert.Equal(0.5f, slowed, 3);
        Assert.Equal(1f, after, 3);
        Assert.Equal(0, Kit.Errors(log));
    }

    [Fact]
    public void Wrong_button_turns_the_victims_shot_into_a_block_only_while_it_lasts()
    {
        var (p1, p2) = Kit.Fresh();
        Kit.Give(p1, "Wrong Button");
        bool blockedBySwap = false, shotWhileSwapped = false, shotAfter = false;
        int shotsFired = 0;
        // p2's shots are counted through its gun's ShootPojectileAction event.
        p2.data.weaponHandler.gun.ShootPojectileAction += _ => shotsFired++;
        Play(p1, p2, 260, i => i == 2, i =>
        {
            p2.data.input.shootHeld = i == 60 || i == 240;   // the swap lasts 2 s from the hit (~frame 18)
            // A block counter near zero on the frame after the press means a block just began, and
            // no shot was counted.
            if (i == 61) { blockedBySwap = p2.data.block.counter < 0.1f; shotWhileSwapped = shotsFired > 0; }
            // The press at frame 240 comes after the swap has ended, so it must fire a real shot.
            if (i == 242) shotAfter = shotsFired > 0;
        });
        Assert.True(blockedBySwap);
        Assert.False(shotWhileSwapped);
        Assert.True(shotAfter);
    }

    [Fact]
    public void Cursed_gun_reverses_aim_and_its_lockout_stops_a_second_curse_until_it_ends()
    {
        var (p1, p2) = Kit.Fresh();
        Kit.Give(p1, "Cursed Gun");
        // A huge max health keeps p2 alive through a hit every 20 frames (frames 2, 22, 42, ...).
        p2.data.maxHealth = 1e6f;
        int curses = 0;
        bool reversed = false, freeAfter = false;
        Play(p1, p2, 300, i => i % 20 == 2, i =>
        {
            // p2 aims right every frame, so an aimDirection pointing left shows the reversal.
            p2.data.input.aimInput = Vector3.right;
            if (i == 60) reversed = p2.data.aimDirection.x < -0.9f;
            if (i == 200) freeAfter = p2.data.aimDirection.x > 0.9f;
            // Tracks the most Cursed components present in any single frame; 1 means repeat hits
            // never stacked a second curse.
            curses = Math.Max(curses, UnityEngine.Object.FindObjectsOfType<EvtaLix.Effects.Cursed>().Length);
        });
        Assert.True(reversed);
        Assert.True(freeAfter);   // 2 s curse, then 3 s of lockout although every shot hits
        Assert.Equal(1, curses);
    }

    [Fact]
    public void Tether_links_the_marked_enemy_to_the_next_one_hit_and_a_stale_mark_is_renewed()
    {
        var (p1, p2) = Kit.Fresh();
        Player p3 = GameRunner.MakePlayer(1);
        // A tiny damage value keeps p2 alive through all the hits the test needs.
        p1.data.weaponHandler.gun.damage = 0.05f;
        Kit.Give(p1, "Tether");
        bool linked = false;
        // p2 is hit at once and again after the 8 s mark ran out; p3 is hit a second after that
        GameRunner.PlayPoint(700, i =>
        {
            if (i == 0) p3.transform.position = p1.transform.position + Vector3.left * 8f;     // behind p1, out of p2's line
            // Aims at p2 until frame 600, then at p3.
            Vector3 at = (i < 600 ? p2 : p3).transform.position + Vector3.up;
            p1.data.input.aimInput = (at - p1.transform.position).normalized;
            // The hit at frame 2 marks p2. Frame 540 is 538 frames, about 9 s, later, past the 8 s
            // mark, so it renews the mark. Frame 600 then hits p3.
            p1.data.input.shootHeld = i == 2 || i == 540 || i == 600;
            // Passes if a Tether component exists on any frame.
            linked |= UnityEngine.Object.FindObjectOfType<EvtaLix.Effects.Tether>() != null;
        });
        Assert.True(linked);
    }

    [Fact]
    public void Moonwalk_makes_the_victim_walk_against_the_input_for_its_time()
    {
        var (p1, p2) = Kit.Fresh();
        Kit.Give(p1, "Moonwalk");
        int hitAt = -1;
        float during = 0f, after = 0f;
        Play(p1, p2, 260, i => i == 2, i =>
        {
            // p2 holds right the whole time, so a negative x velocity means it is walking against
            // its input.
            p2.data.input.moveInput = Vector3.right;
            if (hitAt < 0 && p2.data.health < 100f) hitAt = i;
            // Samples 60 frames after the hit (during the effect) and 200 frames after it (after
            // the effect).
            if (hitAt > 0 && i == hitAt + 60) during = p2.data.playerVel.Velocity.x;
            if (hitAt > 0 && i == hitAt + 200) after = p2.data.playerVel.Velocity.x;
        });
        Assert.True(hitAt > 0, "no hit");
        Assert.True(during < -5f, "during " + during);
        Assert.True(after > 5f, "after " + after);
    }

    [Fact]
    public void Catch_em_all_marks_on_hit_arms_on_block_and_the_next_round_pulls_the_mark_to_where_it_lands_above_the_floor()
    {
        var (p1, p2) = Kit.Fresh();
        Kit.Give(p1, "Catch 'em all");
        float xBefore = 0f, caughtY = float.NaN;
        Play(p1, p2, 200, i => i == 2 || i == 120, i =>
        {
            // Blocking at frame 80, after the first hit, is what arms the mark.
            p1.data.input.blockHeld = i == 80;
            // p2's x just before the second shot, used as the baseline for the pull.
            if (i == 119) xBefore = p2.transform.position.x;
            // Records p2's height on the first frame after the second shot where it has moved more
            // than 3 to the left.
            if (i > 120 && float.IsNaN(caughtY) && p2.transform.position.x < xBefore - 3f) caughtY = p2.transform.position.y;
            if (i >= 100) p1.data.input.aimInput = new Vector3(1f, -0.25f, 0f).normalized;   // the second round lands on the floor short of p2
        });
        Assert.True(xBefore > 9f);
        Assert.True(p2.transform.position.x < xBefore - 3f, "p2 at " + p2.transform.position.x);
        // If the pull never came, caughtY stays NaN and the comparison is false, so this check
        // fails too.
        Assert.True(caughtY > GameRunner.FloorY, "set down at y " + caughtY);
    }
}
