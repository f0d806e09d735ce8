using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// Collects a share of everyone else's lifesteal, regeneration and damage spread.
public class DividendCard : EffectCard<Dividend>
{
    protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        // One share per player: Dividend does not grow with copies.
        cardInfo.allowMultiple = false;
    }

    protected override string GetTitle() => "Dividend";
    protected override string GetDescription() => "Everyone else's investments pay you too. You get a 25% share of every other player's lifesteal, regeneration and damage spread.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;

    /// <summary>
    /// Display text only; keep it in step with Dividend.Share.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Lifesteal", "25% of theirs"),
        Stat(true, "Regen", "25% of theirs"),
        Stat(true, "Damage spread", "25% of theirs"),
    };
}
