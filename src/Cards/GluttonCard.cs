using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// Max health grows with every card held.
public class GluttonCard : EffectCard<Glutton>
{
    protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        // The effect counts cards, not copies, so one copy only.
        cardInfo.allowMultiple = false;
    }

    protected override string GetTitle() => "Glutton";
    protected override string GetDescription() => "Eat up. Your max health grows by 10% for every card you hold.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.NatureBrown;

    /// <summary>
    /// Display text only; keep it in step with Glutton.PerCard.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Health", "+10% per card"),
    };
}
