using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// Heals back three quarters of the damage other players deal you, over three seconds.
public class SecondWindCard : EffectCard<SecondWind>
{
    protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        // The share does not grow with copies, so one copy only.
        cardInfo.allowMultiple = false;
    }

    protected override string GetTitle() => "Second Wind";
    protected override string GetDescription() => "Catch your breath. 75% of the damage other players deal you heals back over 3 seconds.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;

    /// <summary>
    /// Display text only; keep it in step with SecondWind.Portion and SecondWind.Over.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Heal back", "75% of damage over 3s"),
    };
}
