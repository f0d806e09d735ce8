using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

/// <summary>
/// Block to summon 3 daggers at the cursor; block again to send them at the
/// cursor. Each hit deals 25 damage and inflicts purple poison.
/// </summary>
public class PhantomDaggersCard : EffectCard<PhantomDaggers>
{
    /// <summary>
    /// Setup hook from the effect base, so only stats are set; summoning and throwing are in the
    /// effect.
    /// </summary>
    protected override void SetupStats(CardInfo cardInfo, Gun gun,
        ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        // 20 % block cooldown reduction.
        block.cdMultiplier = 0.8f;
    }

    protected override string GetTitle() => "Phantom Daggers";

    protected override string GetDescription()
        => "Block to summon 3 daggers at your cursor. Block again to send " +
           "them at your cursor - 25 damage each & inflicting purple poison.";

    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;

    protected override CardThemeColor.CardThemeColorType GetTheme()
        => CardThemeColor.CardThemeColorType.EvilPurple;

    /// <summary>
    /// Dagger count and per-copy bonus are described here but scaled in the effect.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true,  "Daggers",        "3 (+2 per copy)"),
        Stat(true,  "Block cooldown", "-20%"),
        Stat(false, "Cooldown",       "5s"),
    };
}
