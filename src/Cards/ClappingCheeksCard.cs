/*
 * Clapping Cheeks card: an EffectCard for the ClappingCheeks effect, which the card text ties to
 * landing on an enemy to damage and stun them. Its stat setup raises jump height and move speed
 * and lowers health.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// Jump onto a player to deal damage and stun them
public class ClappingCheeksCard : EffectCard<ClappingCheeks>
{
    protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        // 1.3, 1.2 and 0.8 are the multipliers behind +30% jump, +20% move speed and -20% health.
        // The clap damage and stun values appear only in the stat text.
        statModifiers.jump = 1.3f;
        statModifiers.movementSpeed = 1.2f;
        statModifiers.health = 0.8f;
    }

    protected override string GetTitle() => "Clapping Cheeks";
    protected override string GetDescription() => "Jump over your enemy and clap those cheeks";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;
    protected override CardInfoStat[] GetStats() =>
    [
        Stat(true, "Clap damage", "30%"),
        Stat(true, "Clap stun", "0.25s"),
        Stat(true, "Jump height", "+30%"),
        Stat(true, "Move speed", "+20%"),
        Stat(false, "Health", "-20%"),
    ];
}
