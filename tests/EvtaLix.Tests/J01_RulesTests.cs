using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Xunit;

[Collection("Plugin")]
public class J01_RulesTests
{
    // Every Prefix/Postfix/Finalizer/Transpiler the plugin carries is attached to a real target:
    // a class whose [HarmonyPatch] names nothing that exists, or that loses its attribute, fails here.
    [Fact]
    public void Every_patch_method_is_attached_to_an_existing_target()
    {
        var attached = Harmony.GetAllPatchedMethods().Select(Harmony.GetPatchInfo)
            .SelectMany(i => i.Prefixes.Concat(i.Postfixes).Concat(i.Finalizers).Concat(i.Transpilers))
            .Where(p => p.owner == EvtaLix.Plugin.ModId).Select(p => p.PatchMethod).ToHashSet();
        var names = new[] { "Prefix", "Postfix", "Finalizer", "Transpiler" };
        var loose = typeof(EvtaLix.Plugin).Assembly.GetTypes()
            .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            .Where(m => names.Contains(m.Name) && !attached.Contains(m))
            .Select(m => m.DeclaringType.Name + "." + m.Name).ToList();
        Assert.Empty(loose);
        Assert.DoesNotContain(Debug.History.Take(PluginFixture.LoadLogEnd), e => e.Value.Contains("Harmony patch"));
    }

    // ZenCard.IsReAdd: a reassign (cards given again after a wipe) runs OnAddCard without the gift;
    // the flag is used up, so the next real pick gives again.
    [Fact]
    public void A_reassigned_card_skips_its_pick_reward_once()
    {
        var (p, _) = Kit.Fresh();
        CardInfo ticket = Kit.Card("Golden Ticket");
        ModdingUtils.Utils.Cards.instance.AddCardToPlayer(p, ticket, true, "", 0f, 0f, true);
        EngineLoop.Step(30);
        Assert.Single(p.data.currentCards);
        Kit.Give(p, "Golden Ticket");
        EngineLoop.Step(30);
        Assert.Equal(3, p.data.currentCards.Count);
        Assert.Equal("Legendary", Program.RarityName(p.data.currentCards[2].rarity));
    }
}
