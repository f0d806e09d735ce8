using ModdingUtils.Extensions;
using UnboundLib;
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// Click 2 of your own cards to throw away and you get a random Legendary
public class PrestigeCard : ZenCard
{
    /// <summary>
    /// Only flags are set here. The exchange of two cards for a Legendary is not in this class.
    /// </summary>
    public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        // Can be taken more than once
        cardInfo.allowMultiple = true;

        // Keep other effects from reassigning this card
        try { cardInfo.GetAdditionalData().canBeReassigned = false; }
        catch { }
    }

    protected override string GetTitle() => "Prestige";
    protected override string GetDescription() => "Click 2 of your own cards in your card bar. Both are deleted and you get a random Legendary.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    /// <summary>
    /// The stat lines show both sides of the trade: +1 Legendary for 2 cards.
    /// </summary>
    protected override CardInfoStat[] GetStats() =>
    [
        Stat(true, "Legendary", "+1"),
        Stat(false, "Cards", "-2"),
    ];
}
