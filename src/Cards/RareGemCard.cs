/*
 * Rare Gem card: a stackable Rare card. On add, it calls Mulligan.Add for the player with Rare
 * rarity, which the text describes as reshuffling into a hand of only Rare cards.
 */
using UnboundLib;
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// Shuffles your whole deck and gives you nothing but Rare cards
public class RareGemCard : ZenCard
{
    public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        cardInfo.allowMultiple = true;
        // AllowReAdd is paired with the IsReAdd check in OnAddCard below.
        AllowReAdd(cardInfo);
    }

    public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
    {
        // The method returns before Mulligan.Add when IsReAdd() is true, so only an add where that
        // check is false queues a Rare mulligan.
        if (IsReAdd()) return;
        Mulligan.Add(player, CardInfo.Rarity.Rare);
    }

    protected override string GetTitle() => "Rare Gem";
    protected override string GetDescription() => "Shuffle the deck. Your new hand is nothing but Rare cards.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;
    protected override CardInfoStat[] GetStats() =>
    [
        Stat(true, "Shuffle", "Rare"),
    ];
}
