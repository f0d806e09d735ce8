/*
 * Tests cards that act while their owner is dead or has just died. Each fact kills the owner in
 * the middle of a point with Kill. Some then drive the mouse through Input.mousePosition and
 * SetMouseButton on chosen frames and check map pieces, or the enemy's height or health; others
 * check the owner's own revive or count named visuals with Named. MapPiece adds a 2×1 box collider
 * under the current map to act as a click target.
 */
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Plugin")]
public class J20_DeadPlayerTests
{
    /// <summary>
    /// 1000 upward damage is credited to `by`, which makes it the killer.
    /// </summary>
    static void Kill(Player p, Player by) => p.data.healthHandler.CallTakeDamage(Vector2.up * 1000f, p.transform.position, null, by);
    static Vector3 Screen(Vector3 world) => Camera.main.WorldToScreenPoint(world);
    static int Named(string name) => Object.FindObjectsOfType<Transform>().Count(t => t.name == name);

    static GameObject MapPiece(Vector3 at)
    {
        var go = new GameObject("Piece");
        // The piece is parented to the current map and then placed by world position.
        go.transform.SetParent(MapManager.instance.currentMap.Map.transform, false);
        go.transform.position = at;
        go.AddComponent<BoxCollider2D>().size = new Vector2(2f, 1f);
        return go;
    }

    [Fact]
    public void Poltergeist_click_while_dead_deletes_the_map_piece_under_the_cursor_then_waits_its_cooldown()
    {
        var (a, b) = Kit.Fresh();
        int from = Debug.History.Count;
        Kit.Give(a, "Poltergeist");
        GameRunner.PickPhase(p => { });
        GameObject first = null, second = null;
        bool aliveClickKept = false;
        GameRunner.PlayPoint(150, i =>
        {
            // Both pieces are created on frame 0, six units apart vertically.
            if (i == 0) { first = MapPiece(new Vector3(0f, 0f, 0f)); second = MapPiece(new Vector3(0f, 6f, 0f)); }
            // The cursor is on the first piece until frame 100, then on the second.
            Vector3 at = i < 100 ? Vector3.zero : new Vector3(0f, 6f, 0f);
            a.data.input.aimInput = (at - a.transform.position).normalized;   // a holds the mouse (aims at it)
            // On odd frames the cursor shifts 0.2 world units to the right, so its screen position
            // changes every frame.
            Input.mousePosition = Screen(at + Vector3.right * (i % 2) * 0.2f);
            // Clicks come on frame 5 (alive), frame 60 (dead, over the first piece) and frame 110
            // (over the second piece, 50 frames later).
            Input.SetMouseButton(0, i == 5 || i == 60 || i == 110);
            // first is checked before the kill, after the frame-5 click.
            if (i == 10) { aliveClickKept = first != null; Kill(a, b); }
        });
        Input.SetMouseButton(0, false);
        Assert.True(aliveClickKept);      // alive: the click does nothing
        // Unity's overloaded `==` reports a destroyed object as null.
        Assert.True(first == null);       // dead: the piece under the cursor is gone
        Assert.True(second != null);      // the next click came inside the 5 s cooldown
        Assert.Equal(0, Kit.Errors(from));
    }

    [Fact]
    public void Claw_machine_drags_a_living_player_once_per_death_and_weatherman_strikes_the_enemy_clicked()
    {
        var (a, b) = Kit.Fresh();
        int from = Debug.History.Count;
        Kit.Give(a, "Claw Machine");
        GameRunner.PickPhase(p => { });
        float top = float.MinValue, afterSecond = float.MinValue;
        GameRunner.PlayPoint(260, i =>
        {
            if (i == 5) Kill(a, b);
            b.data.input.aimInput = Vector3.right;                   // b aims away from the cursor
            bool nearB = i < 40 || (i >= 150 && i < 165);
            // Near b, the cursor sits 1.5 to 1.8 units to b's left; otherwise it is far off at
            // (11, 0).
            Input.mousePosition = Screen(nearB ? b.transform.position + Vector3.left * (1.5f + (i % 2) * 0.3f) : new Vector3(11f, 0f, 0f));
            // The button is held over frames 38–99 for the first grab and 160–219 for the second,
            // both in the same death.
            Input.SetMouseButton(0, (i >= 38 && i < 100) || (i >= 160 && i < 220));
            // top is b's highest point before frame 140; afterSecond is its highest from frame 200
            // on.
            if (i < 140) top = Mathf.Max(top, b.transform.position.y);
            if (i >= 200) afterSecond = Mathf.Max(afterSecond, b.transform.position.y);
        });
        Input.SetMouseButton(0, false);
        Assert.True(top > -5f, "grabbed and lifted toward the cursor: " + top);
        Assert.True(afterSecond < GameRunner.FloorY + 3f, "a second grab in the same death does nothing: " + afterSecond);

        (a, b) = Kit.Fresh();
        Kit.Give(a, "Weatherman");
        GameRunner.PickPhase(p => { });
        float hpAfterFirst = 0f; bool stunned = false;
        // Slot 1 (Lightning) sits 54 px left of the bottom centre; click it, then click the enemy; later try again.
        GameRunner.PlayPoint(200, i =>
        {
            bool onBar = i < 40 || (i >= 100 && i < 130);
            Input.mousePosition = onBar ? new Vector3(906f, 40f + i % 2, 0f) : Screen(b.transform.position);
            // Clicks come on frames 30 (bar), 50 (b), 120 (bar) and 140 (b).
            Input.SetMouseButton(0, i == 30 || i == 50 || i == 120 || i == 140);
            if (i == 60) { hpAfterFirst = b.data.health; stunned = b.data.stunHandler.isStunned; }
        });
        Input.SetMouseButton(0, false);
        // If the gun damage and the multiplier are both 1, the strike takes 0.7 × 55 = 38.5,
        // leaving 61.5.
        Assert.Equal(100f - ZenLightning(a), hpAfterFirst, 2);
        Assert.True(stunned);
        Assert.Equal(hpAfterFirst, b.data.health, 2);    // 10 s cooldown: the second cast did nothing
        Assert.Equal(0, Kit.Errors(from));
    }

    // 70% of the caster's bullet damage (55 × damage × multiplier).
    static float ZenLightning(Player p) => 0.7f * 55f * p.data.weaponHandler.gun.damage * p.data.weaponHandler.gun.bulletDamageMultiplier;

    [Fact]
    public void Zombie_rises_at_a_quarter_health_after_three_seconds_only_with_a_living_teammate_once_per_point()
    {
        var (a, b) = Kit.Fresh();
        Player mate = GameRunner.MakePlayer(0);
        int from = Debug.History.Count;
        Kit.Give(a, "Zombie");
        GameRunner.PickPhase(p => { });
        bool deadAt2s = false, aliveAt4s = false; float hp = 0f;
        GameRunner.PlayPoint(560, i =>
        {
            // The second kill, at frame 300, tests the once-per-point limit.
            if (i == 10 || i == 300) Kill(a, b);
            // Frame 130 is 120 frames after the first death, and frame 260 is 250 frames after it.
            if (i == 130) deadAt2s = a.data.dead;
            if (i == 260) { aliveAt4s = !a.data.dead; hp = a.data.health; }
        });
        Assert.True(deadAt2s && aliveAt4s);
        Assert.Equal(a.data.maxHealth * 0.25f, hp, 2);
        Assert.True(a.data.dead);                        // the second death in the point stays dead

        // mate dies first in the same frame, so a has no living teammate when it dies.
        GameRunner.PlayPoint(300, i => { if (i == 10) { Kill(mate, b); Kill(a, b); } });
        Assert.True(a.data.dead);                        // no living teammate: no rise
        Assert.Equal(0, Kit.Errors(from));
    }

    [Fact]
    public void Hallucinations_show_the_enemy_phantom_clones_during_the_point_and_clear_them_when_the_players_go()
    {
        var (a, b) = Kit.Fresh();
        int from = Debug.History.Count;
        Kit.Give(a, "Hallucinations");
        GameRunner.PickPhase(p => { });
        int most = 0;
        // most is the largest number of phantoms seen on any one frame.
        GameRunner.PlayPoint(480, i => most = Mathf.Max(most, Named("Zen_Phantom")));
        Assert.InRange(most, 1, 2);                      // one opponent: at most 2 at once
        // A fresh pair replaces the players, so their phantoms should be cleared.
        Kit.Fresh();
        EngineLoop.Step(2);
        Assert.Equal(0, Named("Zen_Phantom"));
        Assert.Equal(0, Kit.Errors(from));
    }
}
