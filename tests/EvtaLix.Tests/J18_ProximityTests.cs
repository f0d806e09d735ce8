// J18 passive proximity/state effects: reloading, landing, jumping over, standing still or nearing a teammate triggers them.
using System;
using System.Linq;
using EvtaLix.Effects;
using UnityEngine;
using Xunit;

[Collection("Plugin")]
public class J18_ProximityTests
{
    static readonly float Floor = GameRunner.FloorY + 0.9f * 1.2f;

    // One point without shooting unless `shoot(i)`; p2 stands `gap` to the right of p1; look(i) runs before frame i.
    static void Play(Player p1, Player p2, int frames, float gap, Action<int> look = null, Func<int, bool> shoot = null) =>
        GameRunner.PlayPoint(frames, i =>
        {
            if (i == 0) p2.transform.position = p1.transform.position + Vector3.right * gap;
            p1.data.input.aimInput = Vector3.right;
            p1.data.input.shootHeld = shoot != null && shoot(i);
            look?.Invoke(i);
        });

    [Fact]
    public void Reloading_stuns_nearby_enemies_landing_a_fall_blasts_and_jumping_over_claps()
    {
        var (p1, p2) = Kit.Fresh();
        int log = Debug.History.Count;
        Kit.Give(p1, "Electric Cherry");
        p2.data.maxHealth = p2.data.health = 1000f;
        bool stunnedBefore = false, stunnedAtReload = false;
        // p1 fires its 3 bullets into p2 (3 units away); the reload that follows zaps p2.
        Play(p1, p2, 80, 3f, i =>
        {
            p2.transform.position = p1.transform.position + Vector3.right * 3f;
            bool reloading = p1.data.weaponHandler.gun.isReloading;
            if (!reloading) stunnedBefore |= p2.data.stunHandler.isStunned;
            else stunnedAtReload |= p2.data.stunHandler.isStunned;
        }, i => true);
        Assert.False(stunnedBefore);
        Assert.True(stunnedAtReload);

        // PhD Flopper: dropped from 8 units up beside p2, the landing hurts p2; a short hop does nothing.
        (p1, p2) = Kit.Fresh();
        Kit.Give(p1, "PhD Flopper");
        Play(p1, p2, 60, 1f, i => { if (i == 1) p1.data.input.jumpHeld = true; if (i == 2) p1.data.input.jumpHeld = false; });
        Assert.Equal(p2.data.maxHealth, p2.data.health);
        Play(p1, p2, 90, 1f, i => { if (i == 1) p1.transform.position += Vector3.up * 8f; });
        Assert.InRange(p2.data.health, p2.data.maxHealth - p1.data.health * 0.4f * 8f / 15f - 0.5f, p2.data.maxHealth - p1.data.health * 0.4f * 8f / 15f + 0.5f);

        // Clapping Cheeks: falling past right above p2 claps it once.
        (p1, p2) = Kit.Fresh();
        Kit.Give(p1, "Clapping Cheeks");
        Play(p1, p2, 60, 0f, i => { if (i == 1) p1.transform.position += Vector3.up * 5f; });
        Assert.Equal(p2.data.maxHealth - ClappingCheeks.Damage, p2.data.health, 1);
        Assert.Contains(Kit.Card("Clapping Cheeks").cardStats, s => s.stat == "Clap damage" && s.amount == ClappingCheeks.Damage.ToString());   // the text says what the clap does
        Assert.Equal(0, Kit.Errors(log));
    }

    [Fact]
    public void Standing_still_and_teammates_heal_and_an_organ_donor_heals_the_team_on_death()
    {
        var (p1, p2) = Kit.Fresh();
        Player mate = GameRunner.MakePlayer(0);
        Kit.Give(p1, "Zen State");
        Kit.Give(mate, "Mama's Boy");
        Kit.Give(mate, "Organ Donor");
        Kit.Give(p2, "High Five");
        float zenMoving = 0f, farMate = 0f;
        GameRunner.PlayPoint(240, i =>
        {
            if (i == 0) foreach (Player p in new[] { p1, p2, mate }) p.data.health = 50f;
            mate.transform.position = p1.transform.position + Vector3.right * (i < 60 ? 20f : 3f);
            if (i < 60) p1.transform.position += Vector3.right * 0.05f;   // moving: no zen
            if (i == 59) { zenMoving = p1.data.health; farMate = mate.data.health; }
        });
        Assert.Equal(50f, zenMoving);
        Assert.True(p1.data.health > 50f + 20f * 1.5f);                 // still for the last 3 s
        Assert.Equal(50f, farMate);                                      // teammate too far
        Assert.Equal(mate.data.maxHealth, mate.data.health);             // teammate near: 15 HP/s
        Assert.Equal(50f, p2.data.health);                               // High Five needs a teammate

        // The donor dies: p1 (its living teammate) regenerates 20% max HP a second for 5 s.
        GameRunner.PlayPoint(60, i =>
        {
            if (i == 0) { p1.data.health = 10f; p1.transform.position += Vector3.right * 8f; mate.data.healthHandler.CallTakeDamage(Vector2.up * 500f, mate.transform.position); }
        });
        Assert.True(mate.data.dead);
        Assert.True(p1.data.health > 10f + 20f * 0.9f);
    }

    [Fact]
    public void High_five_buffs_both_and_quick_revive_comes_back_weak()
    {
        var (p1, p2) = Kit.Fresh();
        Player mate = GameRunner.MakePlayer(0);
        Kit.Give(p1, "High Five");
        Kit.Give(p1, "Quick Revive");
        float speed = p1.data.stats.movementSpeed, mateSpeed = mate.data.stats.movementSpeed;
        GameRunner.PlayPoint(30, i =>
        {
            if (i == 0) { p1.data.health = 20f; mate.data.health = 20f; }
            mate.transform.position = p1.transform.position + Vector3.right * 1.5f;
        });
        Assert.Equal(speed * HighFive.SpeedBoost, p1.data.stats.movementSpeed, 3);
        Assert.Equal(mateSpeed * HighFive.SpeedBoost, mate.data.stats.movementSpeed, 3);
        Assert.True(p1.data.health > 20f && mate.data.health > 20f);

        float damage = p1.data.weaponHandler.gun.damage;
        GameRunner.PlayPoint(200, i => { if (i == 5) p1.data.healthHandler.CallTakeDamage(Vector2.up * 500f, p1.transform.position); });
        Assert.False(p1.data.dead);
        Assert.Equal(0, p1.data.stats.remainingRespawns);
        Assert.Equal(p1.data.maxHealth * 0.5f, p1.data.health, 0);
        Assert.Equal(damage * 0.5f, p1.data.weaponHandler.gun.damage, 3);
    }

    [Fact]
    public void Auras_hurt_or_fling_close_enemies_and_phoenix_wings_fly_while_jump_is_held()
    {
        foreach (var (title, gap, hurt) in new[] { ("Personal Space", 3f, true), ("Static Shock", 1.2f, true), ("Hydra", 10f, true), ("Tremor", 1.5f, false) })
        {
            var (p1, p2) = Kit.Fresh();
            Kit.Give(p1, title);
            Vector3 start = Vector3.zero;
            Play(p1, p2, 120, gap, i => { if (i == 1) start = p2.transform.position; });
            Assert.True(hurt ? p2.data.health < p2.data.maxHealth : Vector3.Distance(start, p2.transform.position) > 3f, title);
        }

        // Phoenix Wings: holding jump keeps p1 flying (a plain jump is long over), burning p2 below.
        foreach (bool wings in new[] { false, true })
        {
            var (p1, p2) = Kit.Fresh();
            if (wings) Kit.Give(p1, "Phoenix Wings");
            Play(p1, p2, 150, 1f, i => p1.data.input.jumpHeld = true);
            p1.data.input.jumpHeld = false;
            Assert.Equal(wings, p1.transform.position.y - Floor > 2f);
            Assert.Equal(wings, p2.data.health < p2.data.maxHealth);
        }
    }
}
