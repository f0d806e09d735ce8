/*
 * Gacha Addict card: a stackable Rare card. When it is added, it asks CardGifts for one Common,
 * one Uncommon and one Rare card, each chosen by a rarity predicate. Setup calls AllowReAdd, and
 * OnAddCard returns before any gift whenever IsReAdd() is true.
 */
using UnboundLib;
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// Gives you one random Common, one random Uncommon and one Rare. Stacks
public class GachaAddictCard : ZenCard
{
    public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        // Can be taken more than once
        cardInfo.allowMultiple = true;
        AllowReAdd(cardInfo);
    }

    // Picking it up hands you a random Common, Uncommon and Rare
    public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
    {
        // Without this guard, every add for which IsReAdd() is true would hand out three more
        // cards.
        if (IsReAdd()) return;
        CardGifts.Give(player, 1, (CardInfo c) => c.rarity == CardInfo.Rarity.Common);
        CardGifts.Give(player, 1, (CardInfo c) => c.rarity == CardInfo.Rarity.Uncommon);
        // This card is itself Rare, so the Rare pull skips any card that carries a GachaAddictCard
        // component. Otherwise it could hand back a copy of itself. The Common and Uncommon pulls
        // need no such check.
        CardGifts.Give(player, 1, (CardInfo c) => c.rarity == CardInfo.Rarity.Rare && c.GetComponent<GachaAddictCard>() == null);
    }

    protected override string GetTitle() => "Gacha Addict";
    protected override string GetDescription() => "One more pull. Just one more. Gives you a random Common, Uncommon and Rare card.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    protected override CardInfoStat[] GetStats() =>
    [
        Stat(true, "Common", "+1"),
        Stat(true, "Uncommon", "+1"),
        Stat(true, "Rare", "+1"),
    ];
}
