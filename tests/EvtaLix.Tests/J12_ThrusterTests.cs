// J12 thruster variants: the vanilla thruster the bullet leaves on the target pushes toward the shooter, down, or push-pull.
using System.Linq;
using EvtaLix.Effects;
using HarmonyLib;
using ModdingUtils.Utils;
using UnityEngine;
using Xunit;

/// <summary>
/// Each HitOnce builds its own fresh pair, so every measurement starts from the same setup.
/// </summary>
[Collection("Plugin")]
public class J12_ThrusterTests
{
    // p1 (holding `card`) fires once at p2, who stands still; returns p2's x when hit and `later` frames later, and the
    // thrust direction the patched Thruster used on its first step.
    static (float, float, Vector2) HitOnce(CardInfo card, int later = 50)
    {
        var (p1, p2) = Kit.Fresh();
        // Uses ModdingUtils directly instead of Kit.Give, so vanilla CardInfos from
        // GameRunner.VanillaCards go through the same path.
        Cards.instance.AddCardToPlayer(p1, card, false, "", 0f, 0f, true);
        float hitX = 0f, laterX = 0f;
        int hitAt = -1;
        Vector2 thrust = Vector2.zero;
        // Runs later + 50 frames, so the later sample fits only if the hit lands within 50 frames.
        GameRunner.PlayPoint(later + 50, i =>
        {
            Vector3 at = p2.transform.position + Vector3.up;
            Input.mousePosition = Camera.main.WorldToScreenPoint(at);
            p1.data.input.aimInput = (at - p1.transform.position).normalized;
            p1.data.input.shootHeld = i == 2;
            // The first frame a Thruster appears under p2 is taken as the hit frame.
            Thruster t = p2.GetComponentInChildren<Thruster>();
            if (hitAt < 0 && t != null) { hitAt = i; hitX = p2.transform.position.x; }
            // Reads the private startForward field through Harmony's Traverse two frames after the
            // hit. If the thruster is already gone, thrust stays zero.
            if (hitAt > 0 && i == hitAt + 2 && t != null) thrust = Traverse.Create(t).Field("startForward").GetValue<Vector2>();
            if (hitAt > 0 && i == hitAt + later) laterX = p2.transform.position.x;
        });
        Assert.True(hitAt > 0, card.cardName + " left no thruster");
        return (hitX, laterX, thrust);
    }

    [Fact]
    public void Reverse_thruster_pulls_player2_toward_the_shooter_where_vanilla_pushes_away()
    {
        int log = Debug.History.Count;
        var (x0, x1, dir) = HitOnce(Kit.Card("Reverse Thruster"));
        Assert.True(x1 < x0 - 1f, $"reverse: {x0} -> {x1}");
        Assert.True(dir.x < -0.99f, "reverse thrust " + dir);
        // The same measurement on the vanilla thruster serves as the baseline the reverse card
        // must differ from.
        var (v0, v1, vdir) = HitOnce(GameRunner.VanillaCards["thruster"]);
        Assert.True(v1 > v0 + 1f, $"vanilla: {v0} -> {v1}");
        Assert.True(vdir.x > 0.9f);
        Assert.Equal(0, Kit.Errors(log));
    }

    [Fact]
    public void Down_and_push_pull_thrusters_point_down_and_first_along_the_shot()
    {
        // Assert.Equal on Vector2 uses exact Equals, so the thrust must be exactly (0, −1).
        Assert.Equal(Vector2.down, HitOnce(Kit.Card("Down Thruster")).Item3);
        Assert.True(HitOnce(Kit.Card("Push-Pull Thruster")).Item3.x > 0.9f);
    }

    [Fact]
    public void Push_pull_thruster_pushes_the_target_away_then_pulls_it_back()
    {
        // pushed and pulled come from two separate fresh runs sampled 60 and 118 frames after the
        // hit. Comparing them relies on both runs playing out the same until then.
        var (x0, pushed, _) = HitOnce(Kit.Card("Push-Pull Thruster"), 60);
        var (_, pulled, _) = HitOnce(Kit.Card("Push-Pull Thruster"), 118);
        Assert.True(pushed > x0 + 1f, $"push: {x0} -> {pushed}");
        Assert.True(pulled < pushed - 1f, $"pull: {pushed} -> {pulled}");
    }

    [Fact]
    public void Each_copy_adds_one_thruster_spawn_and_removing_a_copy_leaves_the_other()
    {
        var (p1, _) = Kit.Fresh();
        Gun gun = p1.data.weaponHandler.gun;
        // Counts the gun's objectsToSpawn entries whose effect carries a ThrustDirection.
        int Thrusters() => gun.objectsToSpawn.Count(o => o.effect != null && o.effect.GetComponent<ThrustDirection>() != null);
        Kit.Give(p1, "Reverse Thruster");
        Kit.Give(p1, "Reverse Thruster");
        Assert.Equal(2, Thrusters());
        Cards.instance.RemoveCardFromPlayer(p1, 0);
        Assert.Equal(1, Thrusters());
        // After the first removal the remaining copy has shifted to index 0.
        Cards.instance.RemoveCardFromPlayer(p1, 0);
        Assert.Equal(0, Thrusters());
    }
}
