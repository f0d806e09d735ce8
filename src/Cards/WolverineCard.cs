using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// Adamantium: block to lunge and slash; knockback barely moves you (WolverineKnockbackPatch).
public class WolverineCard : EffectCard<Wolverine>
{
    protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        // Slashes on every block, so one copy only.
        cardInfo.allowMultiple = false;
    }

    protected override string GetTitle() => "Wolverine";
    protected override string GetDescription() => "Block to lunge at a nearby enemy and slash them three times with adamantium claws, leaving them bleeding. Knockback barely moves you.";
    protected override CardInfo.Rarity GetRarity() => ExtraRarity("Epic", CardInfo.Rarity.Rare);
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;

    /// <summary>
    /// Display text only; keep it in step with Wolverine's constants.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Claws", "3 x 25% of gun"),
        Stat(true, "Bleed", "15% of gun over 2s"),
        Stat(true, "Knockback taken", "-85%"),
    };
}
