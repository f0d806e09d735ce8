using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// Timed star power: speed, contact damage and a knock-up.
public class SuperStarCard : EffectCard<SuperStar>
{
    protected override string GetTitle() => "Super Star";
    protected override string GetDescription() => $"Press {Plugin.StarKey.Value} for 2.5 seconds of star power: run faster and bonk every enemy you touch into the air.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;

    /// <summary>
    /// Display text only; keep it in step with SuperStar's constants.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Star power", "2.5s"),
        Stat(true, "Move speed", "+40%"),
        Stat(true, "Contact damage", "60% of gun"),
        Stat(false, "Cooldown", "5s"),
    };
}
