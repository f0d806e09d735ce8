using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// Bullets swing out and back along the aim line, creeping forward each swing.
public class YoYoRoundsCard : BulletModCard<YoYoRound>
{
    protected override string GetTitle() => "Yo-Yo Rounds";
    protected override string GetDescription() => "Your bullets swing out and back along your aim line three times, creeping a little further each swing.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;

    /// <summary>
    /// Display text only; keep it in step with YoYoRound.Swings and Period.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Swings", "3"),
        Stat(true, "Bullets", "Unbreakable"),
        Stat(false, "Range", "Short"),
    };
}
