using ModdingUtils.Extensions;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// Destroys any card in an enemy's card bar on click. Stacks, so you can run more than one
public class ShredderCard : ZenCard
{
    /// <summary>
    /// Only flags are set here. This class grants no stats and does no deleting itself.
    /// </summary>
    public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        // Can be taken more than once
        cardInfo.allowMultiple = true;

        // Keep other effects from reassigning this card
        try { cardInfo.GetAdditionalData().canBeReassigned = false; }
        catch { }
    }

    protected override string GetTitle() => "Shredder";
    protected override string GetDescription() => "Click any card in an enemy's card bar to <color=#FF4747>Delete</color> it.";
    /// <summary>
    /// Asks ExtraRarity for the "Epic" rarity, with Rare passed as the other value.
    /// </summary>
    protected override CardInfo.Rarity GetRarity() => ExtraRarity("Epic", CardInfo.Rarity.Rare);
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    /// <summary>
    /// Single-space strings give one blank positive stat row.
    /// </summary>
    protected override CardInfoStat[] GetStats() =>
    [
        Stat(true, " ", " "),
    ];
}
