// J11 impact rounds: where a bullet lands it pulls or pushes the enemies near it.
using System;
using System.Linq;
using EvtaLix.Effects;
using UnityEngine;
using Xunit;

[Collection("Plugin")]
public class J11_ImpactTests
{
    // One point: p2 stands at x = 3, p1 fires on the `shots` frames at the floor near x = 0; look(i) runs before frame i.
    static void Play(Player p1, Player p2, int frames, Func<int, bool> shots, Action<int> look = null) =>
        GameRunner.PlayPoint(frames, i =>
        {
            if (i == 0) p2.transform.position = new Vector3(3f, p2.transform.position.y, 0f);
            Vector3 at = new Vector3(0f, GameRunner.FloorY + 0.2f, 0f);
            Input.mousePosition = Camera.main.WorldToScreenPoint(at);
            p1.data.input.aimInput = (at - p1.transform.position).normalized;
            p1.data.input.shootHeld = shots(i);
            look?.Invoke(i);
        });

    static int Holes() => UnityEngine.Object.FindObjectsOfType<BlackHole>().Length;

    [Fact]
    public void Black_hole_rounds_open_a_hole_where_the_bullet_lands_that_pulls_player2_for_two_seconds()
    {
        var (p1, p2) = Kit.Fresh();
        int log = Debug.History.Count;
        Kit.Give(p1, "Black Hole Rounds");
        int opened = -1, closed = -1, most = 0;
        float x0 = 0f, x1 = 0f;
        Play(p1, p2, 260, i => i == 2 || i == 80, i =>
        {
            most = Math.Max(most, Holes());
            if (opened < 0 && Holes() > 0) { opened = i; x0 = p2.transform.position.x; }
            if (opened > 0 && i == opened + 40) x1 = p2.transform.position.x;
            if (opened > 0 && closed < 0 && Holes() == 0) closed = i;
        });
        Assert.True(opened > 0, "no hole");
        Assert.InRange(closed - opened, 115, 125);   // 2 s
        Assert.True(x1 < x0 - 0.5f, $"p2 from {x0} to {x1}");   // pulled toward the hole at x ~ 0
        Assert.Equal(1, most);                                   // the 2nd shot falls in the 3 s cooldown
        Assert.Equal(0, Kit.Errors(log));
    }

    [Fact]
    public void Magnet_rounds_pull_and_repulsor_rounds_push_player2_where_the_bullet_lands()
    {
        float Moved(string title)
        {
            var (p1, p2) = Kit.Fresh();
            Kit.Give(p1, title);
            float x0 = 0f;
            Play(p1, p2, 40, i => i == 2, i => { if (i == 1) x0 = p2.transform.position.x; });
            return p2.transform.position.x - x0;
        }
        float magnet = Moved("Magnet Rounds"), repulsor = Moved("Repulsor Rounds");
        Assert.True(magnet < -1f, "magnet " + magnet);
        Assert.True(repulsor > 1f, "repulsor " + repulsor);
    }
}
