using ModdingUtils.Extensions;
using UnboundLib;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// Right after picking it, click an enemy's card to get a copy of it
public class PickpocketCard : ZenCard
{
    /// <summary>
    /// Only flags are set here. This class grants no stats and copies nothing itself.
    /// </summary>
    public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        // Can be taken more than once
        cardInfo.allowMultiple = true;

        // Keep other effects from reassigning this card
        try { cardInfo.GetAdditionalData().canBeReassigned = false; }
        catch { }
    }

    protected override string GetTitle() => "Pickpocket";
    protected override string GetDescription() => "Right after you pick this, click any card in an enemy's card bar to get a copy of it.";
    /// <summary>
    /// Plain Rare, unlike Shredder and Identity Theft, which ask ExtraRarity for a named rarity.
    /// </summary>
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.NatureBrown;
    protected override CardInfoStat[] GetStats() =>
    [
        Stat(true, "Card", "Copied"),
    ];
}
