/*
 * Tinker Bell card: a single-copy EffectCard for the TinkerBell effect, which its text says is
 * sent out with R. It costs some gun damage.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

public class TinkerBellCard : EffectCard<TinkerBell>
{
    protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        cardInfo.allowMultiple = false;
        // 0.85 is the -15% damage line. The 5s cooldown appears only in the stat text.
        gun.damage = 0.85f;
    }

    protected override string GetTitle() => "Tinker Bell";
    protected override string GetDescription() => "Press R to send out Tinker Bell.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;
    protected override CardInfoStat[] GetStats() =>
    [
        Stat(false, "Damage", "-15%"),
        Stat(false, "Cooldown", "5s"),
    ];
}
