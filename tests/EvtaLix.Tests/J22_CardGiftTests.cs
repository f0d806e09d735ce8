using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Plugin")]
public class J22_CardGiftTests
{
    // The rarities of the first `take` cards after `skip` (a gifted card may itself give more cards later).
    static string[] Rarities(Player p, int skip, int take = 99) => p.data.currentCards.Skip(skip).Take(take).Select(c => Program.RarityName(c.rarity)).ToArray();

    // Picks the card in the pick phase, then lets the host's deferred gifts land.
    static void Pick(Player p, string title)
    {
        GameRunner.PickPhase(q => { if (q == p) Kit.Give(p, title); });
        EngineLoop.Step(60);
    }

    [Fact]
    public void Gacha_addict_gives_one_common_one_uncommon_and_one_rare_card()
    {
        var (a, b) = Kit.Fresh();
        int from = Debug.History.Count;
        Pick(a, "Gacha Addict");
        Assert.Equal(new[] { "Common", "Uncommon", "Rare" }, Rarities(a, 1, 3));
        Assert.Empty(b.data.currentCards);
        Assert.Contains(ModdingUtils.Utils.CardBarUtils.instance.shownAtEndOfPhase, kv => kv.Key == a && kv.Value == a.data.currentCards[3]);
        Assert.Equal(0, Kit.Errors(from));
    }

    [Fact]
    public void Each_gift_card_gives_cards_of_the_rarity_it_names()
    {
        var cases = new (string card, string[] want)[]
        {
            ("Golden Ticket", new[] { "Legendary" }), ("Zen Jackpot", new[] { "Legendary" }), ("Contraband", new[] { "Exotic" }),
            ("Epic Loot", new[] { "Epic" }), ("Pandora's Box", new[] { "Rare", "Rare" }),
        };
        foreach (var k in cases)
        {
            var (a, _) = Kit.Fresh();
            Pick(a, k.card);
            Assert.True(k.want.SequenceEqual(Rarities(a, 1, k.want.Length)), k.card + ": " + string.Join(",", Rarities(a, 1)));
        }
        // Redraw: one more card, from this plugin, never another Redraw.
        var (r, _) = Kit.Fresh();
        Pick(r, "Redraw");
        Assert.True(r.data.currentCards.Count >= 2);
        Assert.Contains(r.data.currentCards[1], Program.PluginCards());
        Assert.NotEqual("Redraw", r.data.currentCards[1].cardName);

        // Lottery: exactly one prize tier - 3 Commons, 2 Uncommons, 1 Rare-or-better or 1 Legendary.
        for (int n = 0; n < 6; n++)
        {
            var (l, _) = Kit.Fresh();
            Pick(l, "Lottery");
            string got = string.Join(",", Rarities(l, 1)) + ",";
            Assert.Contains(new[] { "Common,Common,Common,", "Uncommon,Uncommon,", "Rare,", "Epic,", "Exotic,", "Legendary," }, w => got.StartsWith(w));
        }
    }

    [Fact]
    public void Secret_santa_encore_dupe_troop_and_mimic_give_the_cards_they_name()
    {
        // Secret Santa: the holder a Rare, every other player a Common.
        var (a, b) = Kit.Fresh();
        Pick(a, "Secret Santa");
        Assert.Equal(new[] { "Rare" }, Rarities(a, 1, 1));
        Assert.Equal(new[] { "Common" }, Rarities(b, 0, 1));

        // Encore: a copy of the newest Common/Uncommon that allows copies (a Rare after it is passed over).
        (a, b) = Kit.Fresh();
        Kit.Give(a, "Nifty Fifty"); Kit.Give(a, "Honk"); Kit.Give(a, "Bulber");
        Pick(a, "Encore");
        Assert.Equal("HONK", a.data.currentCards.Last().cardName);
        Assert.Equal(5, a.data.currentCards.Count);

        // Dupe Troop: a copy of one of a teammate's cards; with no teammate, one of your own.
        (a, b) = Kit.Fresh();
        Player mate = GameRunner.MakePlayer(0);
        Kit.Give(mate, "Tortoise"); Kit.Give(b, "Rat");
        Pick(a, "Dupe Troop");
        Assert.Equal("Tortoise", a.data.currentCards.Last().cardName);
        (a, b) = Kit.Fresh();
        Kit.Give(a, "Nifty Fifty"); Kit.Give(b, "Rat");
        Pick(a, "Dupe Troop");
        Assert.Equal(new[] { "Nifty Fifty", "Dupe Troop", "Nifty Fifty" }, a.data.currentCards.Select(c => c.cardName));

        // Mimic: the newest card of every other player.
        (a, b) = Kit.Fresh();
        Player c2 = GameRunner.MakePlayer(1);
        Kit.Give(b, "Rat"); Kit.Give(b, "Tortoise"); Kit.Give(c2, "Gremlin");
        Pick(a, "Mimic");
        Assert.Equal(new[] { "Mimic", "Tortoise", "Gremlin" }, a.data.currentCards.Select(c => c.cardName));
    }
}
