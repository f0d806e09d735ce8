// J7: plain stat cards (ZenCard.SetupCard → the game's ApplyCardStats): a pick changes the stats the card's text names;
// removing the card gives them back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ModdingUtils.Utils;
using UnityEngine;
using Xunit;

// The stats a card can change, by short name (shared with J08).
public static class Stats
{
    /// <summary>
    /// Copies the current values into a new dictionary under the short names that Expect and the
    /// InlineData strings use. Int fields such as numberOfProjectiles, reflects, respawns and
    /// additionalBlocks come out as whole floats, so "proj=2" is compared against 2f.
    /// </summary>
    public static Dictionary<string, float> Of(Player p)
    {
        CharacterData d = p.data;
        Gun g = d.weaponHandler.gun;
        CharacterStatModifiers s = d.stats;
        // "ammo" is read from the GunAmmo found under the gun, not from the gun itself.
        return new Dictionary<string, float>
        {
            ["hp"] = d.maxHealth, ["health"] = d.health, ["damage"] = g.damage, ["atk"] = g.attackSpeed, ["reload"] = g.reloadTime,
            ["pspeed"] = g.projectileSpeed, ["proj"] = g.numberOfProjectiles, ["spread"] = g.spread, ["bounces"] = g.reflects,
            ["ammo"] = g.GetComponentInChildren<GunAmmo>().maxAmmo, ["move"] = s.movementSpeed, ["size"] = s.sizeMultiplier,
            ["lifesteal"] = s.lifeSteal, ["regen"] = s.regen, ["decay"] = s.secondsToTakeDamageOver, ["jumps"] = s.numberOfJumps,
            ["respawns"] = s.respawns, ["blocks"] = d.block.additionalBlocks, ["blockcd"] = d.block.cdMultiplier,
        };
    }

    // "hp=130 move=0.7": every named stat has that value, every other one is unchanged from `before`.
    public static void Expect(Dictionary<string, float> before, Dictionary<string, float> after, string changes, string what)
    {
        // Starts from a copy of `before`, so an empty `changes` string means nothing may differ;
        // the removal checks rely on this.
        var want = new Dictionary<string, float>(before);
        // Empty entries are dropped, so repeated spaces are harmless. Every entry must have the
        // form name=value, or p[1] throws.
        foreach (string kv in changes.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] p = kv.Split('=');
            // The invariant culture makes "0.255" parse with a dot on any machine locale. A name
            // that Stats.Of lacks adds a key that `after` does not have, and the lookup below then
            // throws.
            want[p[0]] = float.Parse(p[1], CultureInfo.InvariantCulture);
            // Naming hp alone also expects current health to equal the new maximum; for example,
            // "hp=130" expects health 130. Writing health= anywhere in the string turns this off,
            // as the hurt-player copies test does.
            if (p[0] == "hp" && !changes.Contains("health=")) want["health"] = want["hp"];
        }
        // The tolerance is an absolute 0.001, so each expected value must match to about three
        // decimals.
        foreach (var kv in want)
            Assert.True(Math.Abs(kv.Value - after[kv.Key]) < 1e-3f, $"{what}: {kv.Key} is {after[kv.Key]}, expected {kv.Value}");
    }
}

/// <summary>
/// Tests in the same xunit collection run one after another, never in parallel with each other.
/// </summary>
[Collection("Plugin")]
public class J07_StatCardsTests
{
    /// <summary>
    /// Each row gives a card title and the stats one copy must leave on a fresh player, in Expect's
    /// name=value form.
    /// </summary>
    [Theory]
    [InlineData("Double Tap", "proj=2 spread=0.1")]
    [InlineData("Gotta Go Fast", "move=1.5 atk=0.255 size=0.75 hp=75")]
    [InlineData("Gremlin", "move=1.2 blockcd=0.75 size=0.7")]
    [InlineData("Demon Mode", "lifesteal=0.3 hp=130 move=0.7 decay=2")]
    [InlineData("Health Potion", "regen=15 lifesteal=0.15 hp=115 move=0.8")]
    [InlineData("Iron Lungs", "ammo=6 hp=120 reload=0.8")]
    [InlineData("Iron Wall", "blocks=1 blockcd=0.75 move=0.8")]
    [InlineData("Nap Time", "regen=15 hp=115 atk=0.36 move=0.9")]
    [InlineData("Osiris", "respawns=1 hp=150 move=0.65 reload=1.3")]
    [InlineData("Ozempic", "hp=125 size=0.7 move=1.25")]
    [InlineData("Succubus", "hp=115 lifesteal=0.25 decay=1.5 jumps=3")]
    [InlineData("Thiccums", "hp=300 move=0.7 size=1.3")]
    [InlineData("Top Up", "ammo=5 atk=0.25 pspeed=1.15 proj=2 spread=0.04")]
    [InlineData("Tortoise", "reload=0.6 move=0.7")]
    [InlineData("Vulture Aid", "ammo=8 reload=1.15")]
    [InlineData("Juggernog", "hp=125")]
    [InlineData("Raccoon", "ammo=6 reload=0.85 hp=90")]
    [InlineData("Speed Cola", "reload=0.75")]
    [InlineData("Stamin-Up", "move=1.25")]
    public void Pick_changes_the_stats_the_text_names_and_removal_restores_them(string title, string changes)
    {
        var (p1, _) = Kit.Fresh();
        var before = Stats.Of(p1);
        Kit.Give(p1, title);
        // No engine step runs between Give and this check, so the stat changes must already be in
        // place when Give returns.
        Stats.Expect(before, Stats.Of(p1), changes, title + " picked");
        // Index 0 is the only card held; the stats are read one engine step after the removal.
        Cards.instance.RemoveCardFromPlayer(p1, 0);
        EngineLoop.Step(1);
        Stats.Expect(before, Stats.Of(p1), "", title + " removed");
        Assert.Empty(p1.data.currentCards);
    }

    // Multipliers compound and additions add per copy, a hurt player keeps its share of health, removing one copy
    // leaves the others; in play the extra revive brings the holder back once.
    [Fact]
    public void Copies_compound_a_removal_keeps_the_rest_and_the_revive_is_used_once()
    {
        var (p1, _) = Kit.Fresh();
        // Halving health first lets the test see how max-health multipliers treat a player who is
        // already hurt.
        p1.data.health = 50f;
        foreach (string t in new[] { "Juggernog", "Juggernog", "Iron Lungs", "Iron Lungs" }) Kit.Give(p1, t);
        var s = Stats.Of(p1);
        // Passing s as both arguments only checks that s holds the named values. Two Juggernog and
        // two Iron Lungs give hp 100 × 1.25 × 1.25 × 1.2 × 1.2 = 225. Health 50 becomes 112.5,
        // keeping its half share. Reload is 0.8 × 0.8 = 0.64.
        Stats.Expect(s, s, "hp=225 health=112.5 ammo=9 reload=0.64", "four copies");
        Cards.instance.RemoveCardFromPlayer(p1, 0);
        // Removing the first Juggernog gives 225 / 1.25 = 180. Because health= is not named,
        // Expect also wants health to be 180, while the Iron Lungs values stay.
        Stats.Expect(s, Stats.Of(p1), "hp=180 ammo=9 reload=0.64", "one Juggernog off");

        Kit.Give(p1, "Osiris");
        bool back = false;
        // At frame 10 the first lethal hit uses Osiris's one revive, so p1 is alive at frame 240.
        // The second lethal hit at frame 250 has no revive left, so p1 ends dead.
        GameRunner.PlayPoint(400, i =>
        {
            if (i == 10 || i == 250) p1.data.healthHandler.CallTakeDamage(Vector2.up * 1000f, p1.transform.position);
            if (i == 240) back = !p1.data.dead;
        });
        Assert.True(back);
        Assert.True(p1.data.dead);
    }
}
