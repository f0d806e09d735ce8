/*
 * Checks Necromancer: when an ally dies a grave stone appears, and the holder blocking at it
 * revives that ally at half health, at most once per round. PlayPoint's callback scripts each
 * frame by killing players, moving the necromancer and holding block, and Stones counts the grave
 * objects by their name.
 */
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Plugin")]
public class J27_NecromancerTests
{
    static void Kill(Player p, Player by) => p.data.healthHandler.CallTakeDamage(Vector2.up * 1000f, p.transform.position, null, by);
    static int Stones() => Object.FindObjectsOfType<Transform>().Count(t => t.name == "Zen_NecroStone");

    [Fact]
    public void Blocking_at_a_fallen_allys_grave_revives_them_at_half_health_once_per_round()
    {
        var (necro, enemy) = Kit.Fresh();
        Player ally = GameRunner.MakePlayer(0);
        int from = Debug.History.Count;
        GameRunner.PickPhase(p => { if (p == necro) Kit.Give(necro, "Necromancer"); });
        int stones = 0; bool revived = false; float hp = 0f;
        GameRunner.PlayPoint(200, i =>
        {
            if (i == 10 || i == 60) Kill(ally, enemy);
            if (i == 20) { stones = Stones(); necro.transform.position = ally.transform.position; }
            // Block is held on frames 30 and 100 only: the first raises the ally killed at frame
            // 10, and the second is refused after the kill at frame 60 because this round's use is
            // spent.
            necro.data.input.blockHeld = i == 30 || i == 100;
            if (i == 40) { revived = !ally.data.dead; hp = ally.data.health; }
        });
        Assert.Equal(1, stones);                                   // the grave shows while a necromancer can raise
        Assert.True(revived);
        Assert.Equal(ally.data.maxHealth * 0.5f, hp, 2);
        Assert.True(ally.data.dead);                               // the second death this round stays
        Assert.Equal(0, Stones());
        Assert.Equal(0, Kit.Errors(from));
    }

    [Fact]
    public void Out_of_reach_or_an_enemy_grave_raises_no_one_and_a_new_round_gives_the_use_back()
    {
        var (necro, enemy) = Kit.Fresh();
        Player ally = GameRunner.MakePlayer(0);
        GameRunner.PickPhase(p => { if (p == necro) Kit.Give(necro, "Necromancer"); });
        GameRunner.PlayPoint(120, i =>
        {
            if (i == 10) { Kill(ally, enemy); Kill(enemy, necro); }
            // The enemy died too, so the necromancer stands on a grave, but not an ally's one, and
            // blocking there must revive no one.
            if (i == 20) necro.transform.position = enemy.transform.position;           // far from the ally, on the enemy's grave
            necro.data.input.blockHeld = i == 30;
        });
        Assert.True(ally.data.dead && enemy.data.dead);

        // Each call plays a new point in the same round: kill the ally, step onto the ally's
        // grave, block once.
        void TryRaise() => GameRunner.PlayPoint(120, i =>
        {
            if (i == 10) Kill(ally, enemy);
            if (i == 20) necro.transform.position = ally.transform.position;
            necro.data.input.blockHeld = i == 30;
        });
        TryRaise();
        Assert.False(ally.data.dead);                               // the failed blocks did not use it up
        TryRaise();
        Assert.True(ally.data.dead);                                // used this round
        GameRunner.EndRound();
        TryRaise();
        Assert.False(ally.data.dead);                               // a new round: raised again
    }
}
