// J14 block abilities: a block (Block.BlockAction) or a held block (InControl playerActions.Block) fires the card's effect.
using System;
using System.Linq;
using EvtaLix.Effects;
using UnityEngine;
using Xunit;

[Collection("Plugin")]
public class J14_BlockAbilityTests
{
    // One point without shooting: p2 stands `gap` right of p1 (p2 shoots back on the p2Shots frames), p1 aims at p2
    // and holds block while block(i); look(i) runs before frame i.
    static void Play(Player p1, Player p2, int frames, Func<int, bool> block, Action<int> look = null,
        float gap = 5f, Func<int, bool> p2Shots = null)
    {
        GameRunner.PlayPoint(frames, i =>
        {
            // p2 is placed only on frame 0, so on later frames it can move or be knocked about
            // freely.
            if (i == 0) p2.transform.position = p1.transform.position + Vector3.right * gap;
            // The mouse is set to p2's screen point on every frame, so the aim keeps following p2
            // as it moves.
            Input.mousePosition = Camera.main.WorldToScreenPoint(p2.transform.position);
            p1.data.input.aimInput = (p2.transform.position - p1.transform.position).normalized;
            // p2 aims along the reverse of p1's aim, so any shots it fires on p2Shots frames fly
            // back toward p1.
            p2.data.input.aimInput = -p1.data.input.aimInput;
            p1.data.input.blockHeld = block(i);
            p2.data.input.shootHeld = p2Shots != null && p2Shots(i);
            look?.Invoke(i);
        });
        // Held inputs are released after the point, so a later Play on the same players does not
        // start with block or shoot still down.
        p1.data.input.blockHeld = p2.data.input.shootHeld = false;
    }

    /// <summary>
    /// This counts the scene objects of type T that FindObjectsOfType returns when it is called.
    /// </summary>
    static int Count<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsOfType<T>().Length;

    /// <summary>
    /// The shell is detected only by a SpriteRenderer's name, and any renderer with that name
    /// counts.
    /// </summary>
    static bool Shelled() => UnityEngine.Object.FindObjectsOfType<SpriteRenderer>().Any(r => r.name == "Zen_TurtleShell");

    [Fact]
    public void Honk_block_pops_the_goose_and_hurts_the_enemy_once_per_cooldown()
    {
        var (p1, p2) = Kit.Fresh();
        int log = Debug.History.Count;
        Kit.Give(p1, "HONK");
        int geese = 0; float afterFirst = 0f;
        // Blocks come at frames 20 and 120. Geese are counted two frames after the first block,
        // and p2's health is read one frame before the second.
        Play(p1, p2, 200, i => i == 20 || i == 120, i =>
        {
            if (i == 22) geese = Count<GnomePop>();
            if (i == 119) afterFirst = p2.data.health;
        });
        Assert.Equal(1, geese);
        Assert.Equal(100f - 55f * Honk.DamageFactor, afterFirst, 2);   // a quarter of the 55 bullet damage
        Assert.Equal(afterFirst, p2.data.health, 2);                    // the block at 2 s fell in the 6 s cooldown
        Assert.Equal(0, Kit.Errors(log));
    }

    [Fact]
    public void A_silenced_player_cannot_fire_it_and_an_enemy_out_of_range_is_spared()
    {
        var (p1, p2) = Kit.Fresh();
        Kit.Give(p1, "HONK");
        int geese = -1;
        // Silence is added at frame 10, ten frames before the block. geese starts at -1, so a
        // result of 0 proves the count was actually read.
        Play(p1, p2, 60, i => i == 20, i => { if (i == 10) p1.data.silenceHandler.RPCA_AddSilence(1f); if (i == 22) geese = Count<GnomePop>(); });
        Assert.Equal(0, geese);
        Assert.Equal(100f, p2.data.health);
        // The same players play again with p2 3 units beyond Honk.Radius. The goose still pops,
        // but p2 keeps full health.
        Play(p1, p2, 60, i => i == 20, i => { if (i == 22) geese = Count<GnomePop>(); }, gap: Honk.Radius + 3f);
        Assert.Equal(1, geese);
        Assert.Equal(100f, p2.data.health);
    }

    [Fact]
    public void Turtle_shell_needs_a_held_block_and_then_takes_no_damage_and_reflects_a_third()
    {
        var (p1, p2) = Kit.Fresh();
        Kit.Give(p1, "Turtle Shell");
        bool tapShell = true, held = false;
        // A block held for the single frame 10 is a tap, and the shell is checked 50 frames later.
        Play(p1, p2, 90, i => i == 10, i => { if (i == 60) tapShell = Shelled(); });
        Assert.False(tapShell);
        // Block is held over frames 10 to 189, with p2 eight units away. p2 fires in bursts on
        // frames 60–69, 80–89, 100–109 and 120–129 (i % 20 < 10).
        Play(p1, p2, 200, i => i >= 10 && i < 190, i => { if (i == 60) held = Shelled(); }, 8f, i => i >= 60 && i < 140 && i % 20 < 10);
        Assert.True(held);
        Assert.Equal(100f, p1.data.health);
        // p2 must have lost more than 55 × TurtleShell.Thorns less 0.5, so at least one reflected
        // hit landed.
        Assert.True(p2.data.health < 100f - 55f * TurtleShell.Thorns + 0.5f, $"player 2 health {p2.data.health}");
        Assert.False(Shelled());   // let go at frame 190
    }

    [Fact]
    public void Kirby_swallows_the_enemy_bullet_and_is_not_hit_by_it()
    {
        var (p1, p2) = Kit.Fresh();
        Kit.Give(p1, "Kirby");
        // Traverse reads Kirby's private field "swallowed" by reflection, so it can be sampled on
        // every frame.
        var swallowed = HarmonyLib.Traverse.Create(p1.GetComponentInChildren<Kirby>()).Field("swallowed");
        int most = 0;
        // Block is held over frames 5 to 89, and p2 fires over frames 40 to 44. most keeps the
        // peak swallowed count, so 1 means one bullet was stored and never more.
        Play(p1, p2, 100, i => i >= 5 && i < 90, i => most = Math.Max(most, swallowed.GetValue<int>()), 4.5f, i => i >= 40 && i < 45);
        Assert.Equal(1, most);
        Assert.Equal(100f, p1.data.health);
    }

    [Fact]
    public void Maximus_drops_a_pooled_barbell_that_falls_onto_the_enemy()
    {
        var (p1, p2) = Kit.Fresh();
        Kit.Give(p1, "Maximus");
        float startY = 0f; int bells = 0;
        Play(p1, p2, 90, i => i == 10, i =>
        {
            var b = UnityEngine.Object.FindObjectsOfType<BarbellClank>();
            // The barbell is looked up one frame after the block to read its spawn height before
            // it falls.
            if (i == 11) { bells = b.Length; startY = b[0].transform.position.y; }
        });
        Assert.Equal(1, bells);
        Assert.True(startY > p2.transform.position.y + Maximus.DropHeight - 0.5f);
        Assert.True(p2.data.health <= 100f - Maximus.DropSpeed + 0.01f, $"player 2 health {p2.data.health}");
    }

    [Fact]
    public void Snowball_charges_while_block_is_held_and_a_short_tap_throws_nothing()
    {
        var (p1, p2) = Kit.Fresh();
        Kit.Give(p1, "Snowball");
        Play(p1, p2, 60, i => i >= 10 && i < 20);                         // 0.17 s: under the 0.2 s start
        Assert.Equal(0, Count<SnowballBody>());
        Play(p1, p2, 200, i => i >= 10 && i < 130, gap: 8f);             // held 2 s, then thrown at p2
        // Block is held over frames 10 to 129, and charging begins 0.2 s (12 frames) in, at frame
        // 22. That gives 108 frames = 1.8 s of charge, taken as a fraction of ChargeTime.
        // Mathf.Lerp clamps that fraction to 1.
        float dealt = Mathf.Lerp(Snowball.MinDamage, Snowball.MaxDamage, (130 - 22) / 60f / Snowball.ChargeTime); // charging starts 0.2 s in
        Assert.InRange(p2.data.health, 100f - dealt - 1.5f, 100f - dealt + 1.5f);
    }

    [Fact]
    public void Phase_walk_turns_wall_collision_off_for_a_second_then_waits_its_cooldown()
    {
        var (p1, p2) = Kit.Fresh();
        Kit.Give(p1, "Phase Walk");
        var walls = p1.GetComponentInParent<PlayerCollision>();
        // With the block back after 1 s, the block at frame 120 is accepted by Block itself, so
        // only the phase's own cooldown can refuse it.
        p1.data.block.cooldown = 1f;                                      // blocks come back sooner than the phase
        var off = new bool[4];
        // phases at 20, ends at 80 in open space; the block at 120 falls in the 3 s cooldown, the one at 280 after it
        Play(p1, p2, 300, i => i == 20 || i == 120 || i == 280, i =>
        {
            // Frames 22, 90, 122 and 282 map to slots 0–3, and IndexOf gives -1 on every other
            // frame.
            int k = Array.IndexOf(new[] { 22, 90, 122, 282 }, i);
            if (k >= 0) off[k] = !walls.enabled;
        });
        // Walls are off just after frame 20 and back on by 90. They stay on at 122 inside the
        // cooldown and are off again at 282, over 3 s after both the phase's start and its end.
        Assert.Equal(new[] { true, false, false, true }, off);
    }

    [Fact]
    public void Clam_slam_only_from_the_air_and_hurts_by_the_fall()
    {
        var (p1, p2) = Kit.Fresh();
        Kit.Give(p1, "Clam Slam");
        // The block is made from the floor with p2 1.5 units away, and no slam happens.
        Play(p1, p2, 60, i => i == 10, gap: 1.5f);
        Assert.Equal(100f, p2.data.health);
        // p1 is lifted 12 units at frame 10, one frame before the block at frame 11.
        Play(p1, p2, 90, i => i == 11, i => { if (i == 10) p1.transform.position += Vector3.up * 12f; }, gap: 1.5f);
        float dealt = 100f * 12f / 15f;                                   // p1's health times the 12-unit drop over 15
        // With dealt = 80, p2's health must land between 19 and 22.
        Assert.InRange(p2.data.health, 100f - dealt - 1f, 100f - dealt + 2f);   // a frame of fall before the block
    }
}
