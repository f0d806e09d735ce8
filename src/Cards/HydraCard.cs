using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// Three heads on your shoulders spit venom at enemies in range. Each extra copy spits faster.
public class HydraCard : EffectCard<Hydra>
{
    protected override string GetTitle() => "Hydra";
    protected override string GetDescription() => "Three serpent heads sprout from your shoulders and take turns spitting venom at any enemy in range.";
    protected override CardInfo.Rarity GetRarity() => ExtraRarity("Epic", CardInfo.Rarity.Rare);
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;

    /// <summary>
    /// Display text only; keep it in step with Hydra.DamageFrac, Every and Range.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Heads", "3"),
        Stat(true, "Venom", "25% of gun every 1s"),
        Stat(true, "Range", "16"),
    };
}
