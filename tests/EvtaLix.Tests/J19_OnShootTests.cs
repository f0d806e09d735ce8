// J19 on-shoot counters: every Nth shot (or after a timer) the shot brings a ring, an orb or a saw; Laser Sight draws the path.
using System;
using System.Collections.Generic;
using System.Linq;
using EvtaLix.Core;
using EvtaLix.Effects;
using UnityEngine;
using Xunit;

/// <summary>
/// Shares the "Plugin" collection, so it never runs in parallel with the other classes there.
/// </summary>
[Collection("Plugin")]
public class J19_OnShootTests
{
    // One point: p1 fires single shots on the `shots` frames at p2; every bullet seen is collected; look(i) runs before frame i.
    static HashSet<ProjectileHit> Play(Player p1, Player p2, int frames, Func<int, bool> shots, Action<int> look = null)
    {
        // A HashSet counts each bullet once, though it is found again on every frame it lives.
        var seen = new HashSet<ProjectileHit>();
        GameRunner.PlayPoint(frames, i =>
        {
            // The aim point is one unit above p2's position.
            Vector3 at = p2.transform.position + Vector3.up;
            Input.mousePosition = Camera.main.WorldToScreenPoint(at);
            p1.data.input.aimInput = (at - p1.transform.position).normalized;
            // shootHeld is true only on the frames chosen by shots, so each chosen frame fires one
            // shot.
            p1.data.input.shootHeld = shots(i);
            foreach (ProjectileHit b in UnityEngine.Object.FindObjectsOfType<ProjectileHit>()) seen.Add(b);
            look?.Invoke(i);
        });
        return seen;
    }

    [Fact]
    public void Bullet_hell_fires_a_ring_of_eight_on_every_third_shot_that_spares_the_shooter()
    {
        var (p1, p2) = Kit.Fresh();
        int log = Debug.History.Count;
        p2.data.maxHealth = 1e6f;
        Kit.Give(p1, "Bullet Hell");
        var ring = new HashSet<ProjectileHit>();
        int afterTwo = 0;
        // Shots on frames 2, 40 and 80; only the third should bring the ring.
        var seen = Play(p1, p2, 150, i => i == 2 || i == 40 || i == 80, i =>
        {
            foreach (ProjectileHit b in UnityEngine.Object.FindObjectsOfType<ProjectileHit>())
                if (BulletCopy.Kind(b.gameObject) == BulletHell.RingKind) ring.Add(b);
            // Frame 79 comes before the third shot, so no ring bullet may exist yet.
            if (i == 79) afterTwo = ring.Count;
        });
        // 3 fired bullets plus 8 ring bullets.
        Assert.Equal(3 + 8, seen.Count);
        Assert.Equal(8, ring.Count);
        Assert.Equal(0, afterTwo);
        // p1 is still at 100, so the ring never hit its shooter.
        Assert.Equal(100f, p1.data.health);
        Assert.Equal(0, Kit.Errors(log));
    }

    [Fact]
    public void Dark_matter_swaps_every_fifth_shot_for_an_orb_and_saw_shot_swaps_the_first_shot_after_seven_seconds()
    {
        var (p1, p2) = Kit.Fresh();
        p2.data.maxHealth = 1e6f;
        Kit.Give(p1, "Dark Matter");
        // With 10 ammo all five shots fit before a reload.
        p1.GetComponentInChildren<GunAmmo>().maxAmmo = 10;
        var orbs = new HashSet<DarkOrb>();
        int orbsBefore = -1;
        // i % 25 == 2 and i < 110 give shots on frames 2, 27, 52, 77 and 102.
        var seen = Play(p1, p2, 200, i => i % 25 == 2 && i < 110, i =>
        {
            // It is read on frame 100, before the fifth shot and before this frame's orbs are
            // added.
            if (i == 100) orbsBefore = orbs.Count;
            foreach (DarkOrb o in UnityEngine.Object.FindObjectsOfType<DarkOrb>()) orbs.Add(o);
        });
        Assert.Equal(0, orbsBefore);
        Assert.Single(orbs);
        Assert.Equal(4, seen.Count);   // the 5th bullet is swapped for the orb in the frame it is fired

        (p1, p2) = Kit.Fresh();
        Kit.Give(p1, "Saw Shot");
        int early = -1, late = -1;
        // Shots on frames 300 and 440; saws are counted at 320 and again at 445.
        Play(p1, p2, 460, i => i == 300 || i == 440, i =>
        {
            if (i == 320) early = UnityEngine.Object.FindObjectsOfType<SawBlade>().Length;
            if (i == 445) late = UnityEngine.Object.FindObjectsOfType<SawBlade>().Length;
        });
        Assert.Equal(0, early);
        Assert.Equal(1, late);
    }

    [Fact]
    public void Laser_sight_draws_a_path_from_the_gun_along_the_aim()
    {
        var (p1, p2) = Kit.Fresh();
        Kit.Give(p1, "Laser Sight");
        // p1 never fires; ten frames let the sight be drawn.
        Play(p1, p2, 10, i => false);
        // Single throws unless exactly one line has this name.
        LineRenderer line = UnityEngine.Object.FindObjectsOfType<LineRenderer>().Single(l => l.name == "Zen_LaserCore");
        Assert.True(line.positionCount > 2);
        Vector3 a = line.GetPosition(0), b = line.GetPosition(line.positionCount - 1);
        Assert.True(Vector2.Distance(a, p1.transform.position) < 2f, "starts at " + a);
        Assert.True(b.x > a.x + 5f, "ends at " + b);   // toward p2 on the right
    }
}
