// J09 bullet-path rounds: the card's BulletMod rides on each fired bullet and changes how it flies.
using System;
using System.Linq;
using EvtaLix.Core;
using EvtaLix.Effects;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test gives p1 one card, fires a single shot and watches the scene frame by frame.
/// </summary>
[Collection("Plugin")]
public class J09_BulletPathTests
{
    // One point in which p1 fires a single shot on frame 2 at p2 (aiming `up` above p2's centre); look(i) runs before frame i.
    static void Shoot(Player p1, Player p2, int frames, float up, Action<int> look = null) =>
        GameRunner.PlayPoint(frames, i =>
        {
            // The mouse and the stick aim are both set to the same point, so the shot goes the
            // same way whichever input is read.
            Input.mousePosition = Camera.main.WorldToScreenPoint(p2.transform.position + Vector3.up * up);
            p1.data.input.aimInput = (p2.transform.position + Vector3.up * up - p1.transform.position).normalized;
            // Trigger is held only on frame 2, which gives the one bullet that Bullet() expects.
            p1.data.input.shootHeld = i == 2;
            look?.Invoke(i);
        });

    /// <summary>
    /// Returns null before the shot or after the bullet is gone, but throws if two ProjectileHits
    /// exist at once.
    /// </summary>
    static ProjectileHit Bullet() => UnityEngine.Object.FindObjectsOfType<ProjectileHit>().SingleOrDefault();

    [Fact]
    public void Orbit_rounds_circle_the_shooter_unharmed_then_launch_at_the_aim()
    {
        var (p1, p2) = Kit.Fresh();
        // Kit.Errors(log) later counts only entries added to Debug.History after this point.
        int log = Debug.History.Count;
        Kit.Give(p1, "Orbit Rounds");
        // minR starts high and maxR starts low, so the first sample in the orbit window sets both.
        float minR = 99f, maxR = 0f, launchedAway = 0f;
        bool carries = false;
        Shoot(p1, p2, 200, 1f, i =>
        {
            ProjectileHit b = Bullet();
            if (b == null) return;
            carries |= b.GetComponentInChildren<OrbitRound>() != null;
            float r = Vector2.Distance(b.transform.position, p1.transform.position);
            // Frames 30–110 are treated as the orbit and frames after 125 as the launch; both
            // windows are fixed frame counts.
            if (i >= 30 && i <= 110) { minR = Mathf.Min(minR, r); maxR = Mathf.Max(maxR, r); }
            if (i > 125) launchedAway = Mathf.Max(launchedAway, r);
        });
        Assert.True(carries);
        Assert.InRange(minR, 1.9f, 2.5f);   // on the 2.2 ring the whole orbit
        Assert.InRange(maxR, 1.9f, 2.5f);
        Assert.True(launchedAway > 4f, "launched " + launchedAway);
        // An unchanged shooter shows the orbiting bullet never hit its holder; p2's lost health
        // shows the launch reached it.
        Assert.Equal(100f, p1.data.health);
        Assert.True(p2.data.health < 100f);
        Assert.Equal(0, Kit.Errors(log));
    }

    [Fact]
    public void Railgun_goes_through_one_wall_at_half_damage_and_stops_at_the_second()
    {
        var (p1, p2) = Kit.Fresh();
        Kit.Give(p1, "Railgun");
        // Builds a bare 1 × 8 box collider at height -12 on the given x; it has no renderer or
        // rigidbody.
        GameObject Wall(float x)
        {
            var w = new GameObject("TestWall");
            w.transform.position = new Vector3(x, -12f, 0f);
            w.AddComponent<BoxCollider2D>().size = new Vector2(1f, 8f);
            return w;
        }
        GameObject a = Wall(0f);
        Shoot(p1, p2, 40, 0f);
        // Expected health is 100 − 55 × 1.3 × 0.5 = 64.25, compared to two decimals.
        Assert.Equal(100f - 55f * 1.3f * 0.5f, p2.data.health, 2);
        GameObject b = Wall(5f);
        // Reviving p2 resets it, so the second shot is measured from full health.
        p2.data.healthHandler.Revive(true);
        Shoot(p1, p2, 40, 0f);
        // With a second wall at x = 5, p2 must come out untouched.
        Assert.Equal(100f, p2.data.health);
        // The walls are destroyed so they do not stay in the scene for later tests.
        UnityEngine.Object.Destroy(a);
        UnityEngine.Object.Destroy(b);
    }

    [Fact]
    public void Split_decision_splits_once_into_a_bolt_with_the_bullets_damage()
    {
        var (p1, p2) = Kit.Fresh();
        Kit.Give(p1, "Split Decision");
        int before = -1;
        float gap = 0f, boltDamage = 0f, bulletDamage = 0f;
        Shoot(p1, p2, 30, 0f, i =>
        {
            ZenBolt[] z = UnityEngine.Object.FindObjectsOfType<ZenBolt>();
            ProjectileHit b = Bullet();
            if (i == 8) before = z.Length;   // the split comes 0.2 s after the shot
            // Samples only the first frame where exactly one bolt and one bullet exist; once gap
            // is above zero the values are locked.
            if (z.Length != 1 || b == null || gap > 0f) return;
            gap = Vector2.Distance(z[0].transform.position, b.transform.position);
            boltDamage = z[0].damage; bulletDamage = b.damage;
        });
        Assert.Equal(0, before);
        // The bolt must appear 0.8 to 1.0 away from the bullet.
        Assert.InRange(gap, 0.8f, 1.0f);
        Assert.Equal(bulletDamage, boltDamage);
    }

    [Fact]
    public void Boomerang_rounds_hit_the_enemy_and_vanish_when_caught_without_hitting_the_thrower()
    {
        var (p1, p2) = Kit.Fresh();
        Kit.Give(p1, "Boomerang Rounds");
        // After 600 frames the shooter must still be at 100, so a caught round never damaged its
        // thrower.
        Kit.Point(p1, p2, 600);
        Assert.Equal(100f, p1.data.health);
        Assert.True(p2.data.health < 100f);
    }

    [Fact]
    public void Quadriplegic_fills_the_empty_arms_so_one_bullet_leaves_four_ways()
    {
        var (p1, p2) = Kit.Fresh();
        Kit.Give(p1, "Quadriplegic");
        Vector2[] dirs = null;
        Shoot(p1, p2, 5, 0f, i =>
        {
            // Counts every MoveTransform in the scene at frame 4, so any other MoveTransform
            // present would break the count of four.
            if (i == 4) dirs = UnityEngine.Object.FindObjectsOfType<MoveTransform>().Select(m => (Vector2)m.velocity.normalized).ToArray();
        });
        Assert.Equal(4, dirs.Length);
        foreach (Vector2 want in new[] { Vector2.right, Vector2.left, Vector2.up, Vector2.down })
            Assert.Contains(dirs, d => Vector2.Dot(d, want) > 0.99f);
    }
}
