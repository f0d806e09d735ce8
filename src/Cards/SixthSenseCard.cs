using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// The effect and its patches live in Effects/SixthSenseCard.cs.
public class SixthSenseCard : EffectCard<SixthSense>
{
    protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        // The auto-block does not grow with copies, so one copy only.
        cardInfo.allowMultiple = false;
    }

    protected override string GetTitle() => "Sixth Sense";
    protected override string GetDescription() => "You feel bullets coming. Your shield goes up by itself just before a shot hits you, and 20% of the damage you take goes back to whoever dealt it.";
    protected override CardInfo.Rarity GetRarity() => ExtraRarity("Epic", CardInfo.Rarity.Rare);
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;

    /// <summary>
    /// Display text only; keep it in step with SixthSense.Thorns.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Auto block", "Yes"),
        Stat(true, "Thorns", "20%"),
    };
}
