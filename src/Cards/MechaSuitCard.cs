/*
 * Sets the Mecha Suit card's one-copy rule, its health penalty and its card text; the mech itself
 * comes from the MechSuit type passed to EffectCard.
 */
using UnityEngine;
using UnboundLib.GameModes;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    /// <summary>
    /// Mecha Suit: press G to climb into a mech. Inside it you take half damage, clicking punches,
    /// and jumping in the air ground-pounds.
    /// </summary>
    public class MechaSuitCard : EffectCard<MechSuit>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
            // 0.8 is the -20% Health drawback listed in GetStats.
            statModifiers.health = 0.8f;
        }

        protected override string GetTitle() => "Mecha Suit";
        protected override string GetDescription() => "Press G to climb into a mech: take half damage, click to punch, jump in the air to ground-pound.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
        /// <summary>
        /// Only the Health line mirrors a value set in SetupStats; the duration, damage-taken,
        /// punch and cooldown lines are text only and are not set by this class.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            ZenCard.Stat(true, "for 6s", "Mech"),
            ZenCard.Stat(true, "inside Mech", "-50% dmg taken"),
            ZenCard.Stat(true, "Punch / Stomp", "90% dmg / 35"),
            ZenCard.Stat(false, "Health", "-20%"),
            ZenCard.Stat(false, "Cooldown", "15s"),
        };
    }
}
