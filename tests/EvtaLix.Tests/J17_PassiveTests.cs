// J17 passive damage/force modifiers: being hit or hitting is changed as each card says.
using System;
using System.Linq;
using EvtaLix.Core;
using ModdingUtils.Utils;
using UnityEngine;
using Xunit;

/// <summary>
/// Runs in the shared "Plugin" collection, one test at a time with the other classes in it.
/// </summary>
[Collection("Plugin")]
public class J17_PassiveTests
{
    // One point in which p1 aims and fires at p2 standing `gap` to its right; look(i) runs before frame i.
    static void Shoot(Player p1, Player p2, int frames, float gap = 8f, Action<int> look = null) =>
        GameRunner.PlayPoint(frames, i =>
        {
            // The gap is set only on frame 0; after that p2 can be knocked away.
            if (i == 0) p2.transform.position = p1.transform.position + Vector3.right * gap;
            // Program.Drive is given an empty key list; the block flag is forced off right after
            // it, so p1 never blocks here.
            Program.Drive(p1, p2, new System.Collections.Generic.List<KeyCode>(), i, null, null);
            p1.data.input.blockHeld = false;
            look?.Invoke(i);
        });

    [Fact]
    public void Plot_armor_caps_each_hit_at_30_percent_and_soft_shell_sends_15_percent_back()
    {
        var (p1, p2) = Kit.Fresh();
        int log = Debug.History.Count;
        Kit.Give(p2, "Plot Armor");
        Kit.Give(p2, "Soft Shell");
        // last holds health from the previous frame. biggest is the largest single-frame drop.
        // taken sums only the drops, so healing never lowers it.
        float last = p2.data.health, biggest = 0f, taken = 0f;
        Shoot(p1, p2, 90, look: i => { biggest = Mathf.Max(biggest, last - p2.data.health); taken += Mathf.Max(0f, last - p2.data.health); last = p2.data.health; });
        Assert.True(taken > 0f);
        // With maxHealth 100 the largest hit must be between 1 and 30.01, and the lower bound
        // proves a real hit landed.
        Assert.InRange(biggest, 1f, 0.3f * p2.data.maxHealth + 0.01f);
        // For example, if taken is 60, p1 must be at maxHealth − 9, to two decimals.
        Assert.Equal(p1.data.maxHealth - taken * 0.15f, p1.data.health, 2);
        Assert.Equal(0, Kit.Errors(log));
    }

    [Fact]
    public void Demigod_shrugs_off_stuns_slows_forces_homing_and_the_border_but_not_bullets()
    {
        var (p1, p2) = Kit.Fresh();
        Kit.Give(p2, "Demigod");
        foreach (Player p in new[] { p1, p2 })
        {
            // Every effect is applied to both players; p1 has no card and is the control.
            p.data.stunHandler.AddStun(0.5f);
            p.data.stats.RPCA_AddSlow(0.8f);
            p.data.healthHandler.CallTakeForce(Vector2.up * 5000f);
        }
        // p1 shows that stun, slow and force all took hold, so their absence on p2 comes from the
        // card.
        Assert.True(p1.data.stunHandler.isStunned && p1.data.stats.GetSlow() > 0f && p1.data.playerVel.Velocity.y > 0f);
        Assert.False(p2.data.stunHandler.isStunned);
        Assert.Equal(0f, p2.data.stats.GetSlow());
        Assert.Equal(0f, p2.data.playerVel.Velocity.y);
        // Homing picks the other player even from right next to the demigod.
        Assert.Equal(p1, PlayerManager.instance.GetClosestPlayer(p2.transform.position, false));
        // Out of bounds: bounced back in without the border's damage.
        p2.transform.position = new Vector3(0f, GameRunner.ArenaHalfSize.y + 3f, 0f);
        // Two steps let the out-of-bounds handling run before health and position are read.
        EngineLoop.Step(2);
        Assert.Equal(p2.data.maxHealth, p2.data.health);
        Assert.True(p2.transform.position.y <= GameRunner.ArenaHalfSize.y);
        Shoot(p1, p2, 90);
        Assert.True(p2.data.health < p2.data.maxHealth);
        // Without the card the stun lands again.
        Cards.instance.RemoveAllCardsFromPlayer(p2);
        // The step lets the card removal take effect before the new stun is applied.
        EngineLoop.Step(2);
        p2.data.stunHandler.AddStun(1f);
        Assert.True(p2.data.stunHandler.isStunned);
    }

    [Fact]
    public void Block_cards_pierce_and_slow_enemy_blocks_and_sixth_sense_blocks_by_itself()
    {
        var (p1, p2) = Kit.Fresh();
        Kit.Give(p1, "Anti-Blockbuild 3000");
        Kit.Give(p1, "Shields Down");
        // One step lets p1's cards change p2's block values before they are read.
        EngineLoop.Step(1);
        Assert.Equal(1.25f, p2.data.block.cdMultiplier, 3);
        Assert.Equal(1.5f, p2.data.block.cdAdd, 3);
        // p2 blocks every bullet, yet each one lands in full (unblockable bullets).
        float last = p2.data.health, hit = 0f;
        // sinceBlock is zeroed every frame so p2 counts as blocking when each bullet arrives; hit
        // is the largest single-frame drop.
        Shoot(p1, p2, 40, look: i => { p2.data.block.sinceBlock = 0f; hit = Mathf.Max(hit, last - p2.data.health); last = p2.data.health; });
        // 55 is a full, unreduced hit, so blocking removed nothing.
        Assert.Equal(55f, hit, 1);
        Cards.instance.RemoveAllCardsFromPlayer(p1);
        EngineLoop.Step(2);
        Assert.Equal(1f, p2.data.block.cdMultiplier, 3);
        Assert.Equal(0f, p2.data.block.cdAdd, 3);

        // Sixth Sense: p2 never presses block, but its shield is up when the first bullet arrives.
        (p1, p2) = Kit.Fresh();
        Kit.Give(p2, "Sixth Sense");
        bool blocked = false;
        Shoot(p1, p2, 20, look: i => blocked |= p2.data.block.IsBlocking());
        Assert.True(blocked);
        Assert.Equal(p2.data.maxHealth, p2.data.health);
    }

    [Fact]
    public void Second_wind_heals_back_dividend_shares_and_absorber_spreads_damage_and_knockback()
    {
        var (p1, p2) = Kit.Fresh();
        Kit.Give(p2, "Second Wind");
        Kit.Give(p1, "Shock Absorber");
        Kit.Give(p1, "Dividend");
        // p2's 40 damage is credited to p1; p1's 40 has no damager.
        p2.data.healthHandler.CallTakeDamage(Vector2.up * 40f, p2.transform.position, null, p1);
        p1.data.healthHandler.CallTakeDamage(Vector2.up * 40f, p1.transform.position);
        p2.data.stats.lifeSteal = 0.4f;
        // 100 − 40 = 60 right away, so Second Wind has not healed yet.
        Assert.Equal(60f, p2.data.health, 1);
        Assert.True(p1.data.health > p1.data.maxHealth - 40f);   // spread over 2 s
        EngineLoop.Step(200);
        // 60 + 0.75 × 40 = 90.
        Assert.Equal(90f, p2.data.health, 0);                    // 75% of 40 back over 3 s
        Assert.Equal(p1.data.maxHealth - 40f, p1.data.health, 1);
        Assert.Equal(0.1f, p1.data.stats.lifeSteal, 3);          // 25% of 0.4
        foreach (Player p in new[] { p1, p2 })
        {
            // Velocities are zeroed so the comparison measures only this knockback.
            p.data.playerVel.Velocity = Vector2.zero;
            p.data.healthHandler.TakeForce(Vector2.right * 1000f, ForceMode2D.Impulse, true);
        }
        Assert.Equal(p2.data.playerVel.Velocity.x * 0.5f, p1.data.playerVel.Velocity.x, 2);   // half the knockback
    }

    [Fact]
    public void Meth_ramps_speed_while_moving_pufferfish_puffs_and_emotional_damage_roasts()
    {
        var (p1, p2) = Kit.Fresh();
        Kit.Give(p1, "Meth");
        Kit.Give(p1, "Emotional Damage");
        Kit.Give(p2, "Pufferfish");
        float size = p2.data.stats.sizeMultiplier, top = 0f;
        bool roast = false;
        GameRunner.PlayPoint(420, i =>
        {
            // Frames 0–99 move right and 100–199 move left, then the cycle repeats, so p1 keeps
            // moving and turns twice.
            p1.data.input.moveInput = new Vector3(i % 200 < 100 ? 1f : -1f, 0f, 0f);
            top = Mathf.Max(top, Mathf.Abs(p1.data.playerVel.Velocity.x));
            if (i == 10) p1.Damage(p2, 30f, Vector2.right);
            // The hit lands on frame 10, and p2's size is checked on the next frame at 1.8 times
            // its start.
            if (i == 11) Assert.Equal(size * 1.8f, p2.data.stats.sizeMultiplier, 3);
            roast |= UnityEngine.Object.FindObjectsOfType<TextMesh>().Any(t => t.name == "Zen_Text" && t.text.Length > 0);
        });
        p1.data.input.moveInput = Vector3.zero;
        // The peak speed must exceed 20 times movementSpeed.
        Assert.True(top > 10f * p1.data.stats.movementSpeed * 2f);
        // After the point p2 is back to its starting size.
        Assert.Equal(size, p2.data.stats.sizeMultiplier, 3);
        Assert.True(roast);
    }
}
