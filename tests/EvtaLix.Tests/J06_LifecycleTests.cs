/*
 * Follows Zen effects across point, round and player resets. A driven point leaves spawned effects
 * under ZenSprites.Root that the point end clears, keeping cooldown pips and the death watch,
 * reports the kill through DeathWatch.OnDied, and leaves a used ability not ready until the round
 * ends. The round-end sweep keeps objects that implement IZenPersistent and destroys the rest, and
 * a round-reset handler that throws is logged once while later handlers still run. Repeated picks
 * of one card stack on a single ability, and Player.FullReset retires it so the next pick makes a
 * new one.
 */
using System;
using System.Linq;
using EvtaLix.Core;
using UnityEngine;
using Xunit;

[Collection("Plugin")]
public class J06_LifecycleTests
{
    /// <summary>
    /// Names of the objects currently under the effect root, without duplicates.
    /// </summary>
    static string[] Spawned() =>
        Enumerable.Range(0, ZenSprites.Root.childCount).Select(i => ZenSprites.Root.GetChild(i).name).Distinct().ToArray();

    /// <summary>
    /// Finds the player's ability by its runtime class name; Single throws if there is none or more
    /// than one.
    /// </summary>
    static ZenAbility Ability(Player p, string type) => p.GetComponentsInChildren<ZenAbility>().Single(a => a.GetType().Name == type);

    [Fact]
    public void Point_end_clears_spawned_effects_round_end_refills_and_a_kill_names_the_killer()
    {
        var (p1, p2) = Kit.Fresh();
        Kit.Give(p1, "Bulber");
        Kit.Give(p1, "Sharknado");
        (Player victim, Player killer) death = (null, null);
        Action<Player, Vector2, Player> onDied = (v, at, k) => death = (v, k);
        DeathWatch.OnDied += onDied;
        try
        {
            string[] lastFrame = null;
            var keys = new System.Collections.Generic.List<KeyCode> { KeyCode.Q, KeyCode.Z };
            // The snapshot is taken on frame 299, the last of the point, while the effects still
            // exist; the single Step after the point lets its end take effect before the after
            // check.
            GameRunner.PlayPoint(300, i => { Program.Drive(p1, p2, keys, i, null, null); if (i == 299) lastFrame = Spawned(); });
            EngineLoop.Step(1);
            Assert.Contains("Zen_Sharknado", lastFrame);
            Assert.Contains("Zen_Fx", lastFrame);
            string[] after = Spawned();
            Assert.DoesNotContain("Zen_Sharknado", after);
            Assert.DoesNotContain("Zen_Fx", after);
            Assert.Contains("Zen_CooldownPip", after);
            Assert.Contains("Zen_DeathWatch", after);
            // The handler recorded (victim, killer), so this asserts p2 died and p1 is named as
            // the killer.
            Assert.Equal((p2, p1), death);
            Assert.False(Ability(p1, "Sharknado").Ready);
            GameRunner.EndRound();
            Assert.True(Ability(p1, "Sharknado").Ready);
        }
        finally { DeathWatch.OnDied -= onDied; }
    }

    // The sweep keeps IZenPersistent objects and pips; a throwing round-reset handler is logged and
    // the next one still runs.
    [Fact]
    public void Reset_keeps_persistent_objects_and_runs_every_round_handler()
    {
        Kit.Fresh();
        var kept = new GameObject("Kept", typeof(Keeper));
        var gone = new GameObject("Gone");
        kept.transform.SetParent(ZenSprites.Root, false);
        gone.transform.SetParent(ZenSprites.Root, false);
        bool second = false;
        // The first handler throws; the second only sets a flag, proving the reset goes on past
        // the exception.
        Action first = () => throw new InvalidOperationException("boom"), next = () => second = true;
        ZenCleanup.OnRoundReset += first;
        ZenCleanup.OnRoundReset += next;
        // Errors are counted from this log position, so only the one logged by the throwing
        // handler is expected.
        int log = Debug.History.Count;
        try
        {
            GameRunner.EndRound();
            EngineLoop.Step(1);
            Assert.True(second);
            Assert.Equal(1, Kit.Errors(log));
            // A destroyed Unity object compares equal to null, so these two lines check that Gone
            // was destroyed and Kept survived.
            Assert.True(kept != null);
            Assert.True(gone == null);
        }
        finally { ZenCleanup.OnRoundReset -= first; ZenCleanup.OnRoundReset -= next; UnityEngine.Object.Destroy(kept); }
    }

    class Keeper : MonoBehaviour, IZenPersistent { }

    // A second copy adds a stack (cooldown x0.8) instead of a second effect, removing one takes it
    // away; after Player.FullReset the old effect is retired and a new pick starts a fresh one.
    [Fact]
    public void Copies_stack_and_a_full_reset_retires_the_stack()
    {
        var (p, _) = Kit.Fresh();
        Kit.Give(p, "Bulber");
        Kit.Give(p, "Bulber");
        ZenAbility bulber = Ability(p, "Bulber");
        Assert.Equal(2, bulber.Stacks);
        // Two stacks give the one-stack cooldown times 0.8, so dividing by 0.8 recovers it: a 10 s
        // cooldown is 8 s with two copies, and 8 / 0.8 = 10.
        float one = bulber.Cooldown / 0.8f;
        // Removing the card at index 1, the second copy, must bring Stacks back to 1 and restore
        // that one-stack cooldown.
        ModdingUtils.Utils.Cards.instance.RemoveCardFromPlayer(p, 1);
        Assert.Equal(1, bulber.Stacks);
        Assert.Equal(one, bulber.Cooldown, 3);

        p.FullReset();
        Assert.True(bulber.Retired);
        Kit.Give(p, "Bulber");
        EngineLoop.Step(1);
        // A frame after the new pick the retired component is gone, and the player holds a fresh
        // Bulber ability with one stack.
        Assert.True(bulber == null);
        Assert.Equal(1, Ability(p, "Bulber").Stacks);
    }
}
