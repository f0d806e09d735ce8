// J13 key abilities: the bound key, with the mouse aiming, fires the ability; cooldown, per-copy scaling, the mouse gate.
using System;
using System.Collections.Generic;
using System.Linq;
using EvtaLix.Core;
using EvtaLix.Effects;
using HarmonyLib;
using UnityEngine;
using Xunit;

[Collection("Plugin")]
public class J13_KeyAbilityTests
{
    // One point without shooting: p2 stands `gap` to the right of p1, p1 aims at p2 with the stick and (unless
    // `controller`) the mouse, holds `key` on the `presses` frames and fires on the `shots` frames; look(i) runs before frame i.
    static void Play(Player p1, Player p2, int frames, KeyCode key, int[] presses, Action<int> look = null,
        float gap = 8f, bool controller = false, Func<int, bool> shots = null)
    {
        GameRunner.PlayPoint(frames, i =>
        {
            // p2 is placed only at frame 0; after that the aim follows wherever it moves.
            if (i == 0) p2.transform.position = p1.transform.position + Vector3.right * gap;
            Vector3 aim = (p2.transform.position - p1.transform.position).normalized;
            // With controller set, the mouse sits 6 units behind p1, opposite the stick aim, so
            // mouse and stick disagree.
            Input.mousePosition = Camera.main.WorldToScreenPoint(controller ? p1.transform.position - aim * 6f : p2.transform.position);
            p1.data.input.aimInput = aim;
            p1.data.input.shootHeld = shots != null && shots(i);
            // Each press holds the key for its frame and the next one.
            Input.SetKey(key, presses.Any(f => i == f || i == f + 1));
            look?.Invoke(i);
        });
        // Releases the key after the point so it cannot stay held into the next test.
        Input.SetKey(key, false);
    }

    /// <summary>
    /// Single throws unless exactly one T sits under the player, so extra copies must share one
    /// ability component.
    /// </summary>
    static T Ability<T>(Player p) where T : ZenAbility => p.GetComponentsInChildren<T>().Single();

    /// <summary>
    /// Finds the one CooldownPip whose private ability field is ab and reports whether its sprite
    /// is drawn.
    /// </summary>
    static bool PipShown(ZenAbility ab) => UnityEngine.Object.FindObjectsOfType<CooldownPip>()
        .Single(c => Traverse.Create(c).Field("ability").GetValue<ZenAbility>() == ab).GetComponent<SpriteRenderer>().enabled;

    /// <summary>
    /// Collects instance IDs across frames, so each projectile counts once however long it lives,
    /// and ones already destroyed stay counted.
    /// </summary>
    static HashSet<int> Seen<T>(HashSet<int> ids) where T : Component
    {
        foreach (T t in UnityEngine.Object.FindObjectsOfType<T>()) ids.Add(t.GetInstanceID());
        return ids;
    }

    [Fact]
    public void Bulber_key_throws_a_boulder_that_hits_player2_and_the_pip_shows_the_cooldown()
    {
        var (p1, p2) = Kit.Fresh();
        int log = Debug.History.Count;
        Kit.Give(p1, "Bulber");
        Bulber ab = Ability<Bulber>(p1);
        var boulders = new HashSet<int>();
        bool readyBefore = false, pipBefore = false, coolingAfter = false, pipHidden = false, readyAgain = false;
        float lowest = 100f;
        Play(p1, p2, 360, KeyCode.Q, new[] { 20, 90 }, i =>
        {
            Seen<BoulderProjectile>(boulders);
            lowest = Mathf.Min(lowest, p2.data.health);
            // Sampled one frame before the first press at 20, and again at frame 60, 40 frames
            // after it.
            if (i == 19) { readyBefore = ab.Ready; pipBefore = PipShown(ab); }
            if (i == 60) { coolingAfter = !ab.Ready; pipHidden = !PipShown(ab); }
            if (i == 340) readyAgain = ab.Ready && PipShown(ab);
        });
        Assert.True(readyBefore && pipBefore);
        Assert.True(coolingAfter && pipHidden);
        Assert.Single(boulders);                       // the press at frame 90 fell in the cooldown
        // lowest is p2's minimum health over the point, allowing 0.01 of slack.
        Assert.True(lowest <= 100f - Bulber.Damage + 0.01f, $"player 2 health {lowest}");
        Assert.True(readyAgain);
        Assert.Equal(0, Kit.Errors(log));
    }

    [Fact]
    public void Cooldown_shrinks_by_a_fifth_per_extra_copy_and_runs_that_long()
    {
        var (p1, p2) = Kit.Fresh();
        Kit.Give(p1, "Bulber");
        Bulber ab = Ability<Bulber>(p1);
        // Each extra copy multiplies the cooldown by 0.8: 5 → 4 → 3.2.
        Assert.Equal(5f, ab.Cooldown, 3);
        Kit.Give(p1, "Bulber");
        Assert.Equal(4f, ab.Cooldown, 3);
        Kit.Give(p1, "Bulber");
        Assert.Equal(3, ab.Stacks);
        Assert.Equal(3.2f, ab.Cooldown, 3);
        int readyAt = -1;
        Play(p1, p2, 300, KeyCode.Q, new[] { 20 }, i => { if (i > 22 && readyAt < 0 && ab.Ready) readyAt = i; });
        // 3.2 s is 192 frames at 60 per second, so ready is expected between frames 210 and 216.
        Assert.InRange(readyAt, 20 + 190, 20 + 196); // 3.2 s after the press
    }

    [Fact]
    public void Controller_aim_or_a_dead_player_cannot_trigger_the_key()
    {
        var (p1, p2) = Kit.Fresh();
        Kit.Give(p1, "Bulber");
        Bulber ab = Ability<Bulber>(p1);
        var boulders = new HashSet<int>();
        // With mouse and stick disagreeing, neither press may throw, start the cooldown or hurt
        // p2.
        Play(p1, p2, 120, KeyCode.Q, new[] { 20, 60 }, i => Seen<BoulderProjectile>(boulders), controller: true);
        Assert.Empty(boulders);
        Assert.True(ab.Ready);
        Assert.Equal(100f, p2.data.health);

        // p1 dies at frame 10, before the press at 20. The same boulders set is reused, so it must
        // still be empty.
        Play(p1, p2, 60, KeyCode.Q, new[] { 20 }, i => { if (i == 10) p1.data.healthHandler.RPCA_Die(Vector2.up); Seen<BoulderProjectile>(boulders); });
        Assert.Empty(boulders);
        Assert.True(ab.Ready);
    }

    [Fact]
    public void Banana_throw_is_free_and_the_second_press_splits_it_and_starts_the_cooldown()
    {
        var (p1, p2) = Kit.Fresh();
        Kit.Give(p1, "Banana Bomb");
        BananaBomb ab = Ability<BananaBomb>(p1);
        bool readyAfterThrow = false, coolingAfterSplit = false;
        var minis = new HashSet<int>();
        Play(p1, p2, 120, KeyCode.R, new[] { 20, 40 }, i =>
        {
            // Ten frames after the first press the ability must still be ready, with exactly one
            // banana out.
            if (i == 30) readyAfterThrow = ab.Ready && UnityEngine.Object.FindObjectsOfType<BananaProjectile>().Length == 1;
            if (i == 45) coolingAfterSplit = !ab.Ready;
            // Bananas are collected only after the second press at 40; three distinct ones must
            // appear.
            if (i > 40) Seen<BananaProjectile>(minis);
        }, gap: 25f);
        Assert.True(readyAfterThrow);
        Assert.True(coolingAfterSplit);
        Assert.Equal(3, minis.Count);
    }

    [Fact]
    public void Mecha_suit_click_punches_instead_of_shooting()
    {
        var (p1, p2) = Kit.Fresh();
        Kit.Give(p1, "Mecha Suit");
        var bullets = new HashSet<int>();
        // The key is pressed at 10, then trigger is held on frames 20–29 with p2 3 units away.
        Play(p1, p2, 90, KeyCode.G, new[] { 10 }, i => Seen<ProjectileHit>(bullets), gap: 3f, shots: i => i >= 20 && i < 30);
        // No ProjectileHit ever appeared, so the clicks never fired bullets.
        Assert.Empty(bullets);
        Assert.True(p2.data.health <= 100f - MechSuit.PunchMin, $"player 2 health {p2.data.health}");
    }
}
