using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// Hold jump in the air to flap upward, leaving a burning trail near enemies.
public class PhoenixWingsCard : EffectCard<PhoenixWings>
{
    protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        // One pair of wings; the effect does not grow with copies.
        cardInfo.allowMultiple = false;
    }

    protected override string GetTitle() => "Phoenix Wings";
    protected override string GetDescription() => "Hold jump in the air to flap upward. Fly near or over enemies to leave a trail of fire that burns whoever touches it.";
    protected override CardInfo.Rarity GetRarity() => ExtraRarity("Epic", CardInfo.Rarity.Rare);
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;

    /// <summary>
    /// Display text only; keep it in step with PhoenixWings.BurnFrac and BurnEvery.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Flight", "Hold jump"),
        Stat(true, "Fire trail", "12% of gun per 0.3s"),
    };
}
