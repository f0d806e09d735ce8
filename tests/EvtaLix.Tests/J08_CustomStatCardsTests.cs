// J8: stat cards with their own OnAddCard/OnRemoveCard code (flat HP/damage, bounces, stolen blocks, gambled ammo,
// vanilla bullet spawns, stats that grow with the cards held): the pick gives what the text says, removal restores.
using System.Linq;
using ModdingUtils.Utils;
using UnityEngine;
using Xunit;

[Collection("Plugin")]
public class J08_CustomStatCardsTests
{
    // Four Stamin-Ups (move 1.25^4) and Sluggish Rounds (damage 0.8, bullet speed 0.8, 1 bounce), then the card: six cards.
    [Theory]
    [InlineData("Nifty Fifty", "hp=150 damage=1.709")]
    [InlineData("Rasputia", "hp=300 move=1.953")]
    [InlineData("Rat", "move=2.93 atk=0.25 reload=0.75 size=0.75 blockcd=0.75 hp=75 bounces=0")]
    [InlineData("Fuck This", "bounces=0")]
    [InlineData("Block Heist", "blocks=1 blockcd=0.75")]
    [InlineData("Deadshot Daiquiri", "pspeed=0.6 damage=0.6 reload=1.25")]
    [InlineData("Mule Kick", "damage=0.6")]
    [InlineData("Deck Builder", "blocks=1")]
    [InlineData("Glutton", "hp=160")]
    [InlineData("Hoarder", "ammo=9")]
    [InlineData("Pack Rat", "proj=2 spread=0.06 damage=0.72")]
    public void Pick_gives_what_the_text_says_and_removal_restores(string title, string changes)
    {
        var (p1, _) = Kit.Fresh();
        for (int i = 0; i < 4; i++) Kit.Give(p1, "Stamin-Up");
        Kit.Give(p1, "Sluggish Rounds");
        var before = Stats.Of(p1);
        Kit.Give(p1, title);
        EngineLoop.Step(2);
        Stats.Expect(before, Stats.Of(p1), changes, title + " picked");
        Cards.instance.RemoveCardFromPlayer(p1, p1.data.currentCards.Count - 1);
        EngineLoop.Step(2);
        Stats.Expect(before, Stats.Of(p1), "", title + " removed");
    }

    // Fuck This clears every player's bounces and decay; when a later removal gives it back (a reassign) it clears
    // only its holder's. Rat takes a bounce only when there is one.
    [Fact]
    public void Fuck_this_clears_everyone_but_a_re_add_only_its_holder()
    {
        var (p1, p2) = Kit.Fresh();
        foreach (Player p in new[] { p1, p2 }) { Kit.Give(p, "Sluggish Rounds"); Kit.Give(p, "Demon Mode"); }
        Kit.Give(p1, "Fuck This");
        foreach (Player p in new[] { p1, p2 })
        {
            Assert.Equal(0, p.data.weaponHandler.gun.reflects);
            Assert.Equal(0f, p.data.stats.secondsToTakeDamageOver);
        }
        Kit.Give(p2, "Sluggish Rounds");
        Kit.Give(p1, "Rat");
        Assert.Equal(0, p1.data.weaponHandler.gun.reflects);
        Cards.instance.RemoveCardFromPlayer(p1, 3);
        Assert.Equal(new[] { "Sluggish Rounds", "Demon Mode", "Fuck This" }, p1.data.currentCards.Select(c => c.cardName));
        Assert.Equal(0, p1.data.weaponHandler.gun.reflects);
        Assert.Equal(0f, p1.data.stats.secondsToTakeDamageOver);
        Assert.Equal(1, p2.data.weaponHandler.gun.reflects);
    }

    // Block Heist takes an enemy's extra block while one has it, else makes one; removal takes the gained ones back.
    [Fact]
    public void Block_heist_steals_from_an_enemy_with_a_block_else_makes_one()
    {
        var (p1, p2) = Kit.Fresh();
        Kit.Give(p2, "Iron Wall");
        Kit.Give(p1, "Block Heist");
        Assert.Equal((1, 0), (p1.data.block.additionalBlocks, p2.data.block.additionalBlocks));
        Kit.Give(p1, "Block Heist");
        Assert.Equal((2, 0), (p1.data.block.additionalBlocks, p2.data.block.additionalBlocks));
        Cards.instance.RemoveCardFromPlayer(p1, 1);
        Assert.Equal(1, p1.data.block.additionalBlocks);
        Cards.instance.RemoveAllCardsFromPlayer(p1);
        Assert.Equal(0, p1.data.block.additionalBlocks);
    }

    // In a point: the gambled ammo (3-10) is shown over the player after the point starts; Deadshot's bullets carry
    // the vanilla homing spawn, Mule Kick's explode where they land.
    [Fact]
    public void Gambled_ammo_is_shown_at_point_start_and_grafted_spawns_ride_the_bullets()
    {
        var (p1, p2) = Kit.Fresh();
        Kit.Give(p1, "Ammo Gambling");
        int extra = p1.data.weaponHandler.gun.GetComponentInChildren<GunAmmo>().maxAmmo - 3;
        Assert.InRange(extra, 3, 10);
        Kit.Give(p1, "Deadshot Daiquiri");
        Kit.Give(p1, "Mule Kick");
        bool homing = false, boom = false;
        GameRunner.PlayPoint(120, i =>
        {
            Program.Drive(p1, p2, new System.Collections.Generic.List<KeyCode>(), i, null, null);
            homing |= Object.FindObjectsOfType<ProjectileHit>().Any(b => b.transform.Find("A_Homing(Clone)") != null);
            boom |= Object.FindObjectsOfType<Transform>().Any(t => t.name == "A_Explosion(Clone)");
        });
        Assert.True(homing && boom);
        Assert.Contains(Object.FindObjectsOfType<TextMesh>(), t => t.text == "+" + extra + " Bullets");
    }

    // Glutton keeps the health share as max health grows; the per-card stats follow the count down as well as up.
    [Fact]
    public void Per_card_stats_follow_the_card_count_both_ways()
    {
        var (p1, _) = Kit.Fresh();
        foreach (string t in new[] { "Glutton", "Hoarder", "Deck Builder", "Pack Rat" }) Kit.Give(p1, t);
        for (int i = 0; i < 7; i++) Kit.Give(p1, "Stamin-Up");
        EngineLoop.Step(1);
        p1.data.health = p1.data.maxHealth / 2f;
        Kit.Give(p1, "Stamin-Up");
        EngineLoop.Step(1);
        var s = Stats.Of(p1);
        Assert.Equal((220f, 110f, 15f, 2f, 3f), (Mathf.Round(s["hp"]), Mathf.Round(s["health"]), s["ammo"], s["blocks"], s["proj"]));
        Cards.instance.RemoveCardsFromPlayer(p1, new[] { 4, 5, 6 });
        EngineLoop.Step(2);
        s = Stats.Of(p1);
        Assert.Equal((190f, 12f, 1f, 2f), (Mathf.Round(s["hp"]), s["ammo"], s["blocks"], s["proj"]));
    }
}
