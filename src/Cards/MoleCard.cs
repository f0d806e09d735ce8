using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// Dig down through the floor, or up through the ceiling while holding up.
public class MoleCard : EffectCard<Mole>
{
    protected override string GetTitle() => "Mole";
    protected override string GetDescription() => $"Press {Plugin.MoleKey.Value} to dig down through the floor under you. Hold up while you press it to dig up through the ceiling.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.NatureBrown;

    /// <summary>
    /// Display text only; keep it in step with Mole.CooldownSeconds.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Dig", "Through floors"),
        Stat(false, "Cooldown", "3s"),
    };
}
