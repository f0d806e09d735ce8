/*
 * Card granting the ClappingCheeks ability and changing jump, movement and health multipliers.
 */
using UnityEngine;
using Photon.Pun;
using Sonigon;
using Sonigon.Internal;
using UnboundLib; 
using UnboundLib.Cards;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    public class ClappingCheeksCard : EffectCard<ClappingCheeks>
    {
        /// <summary>
        /// Each value multiplies the player's current stat: jump height ×1.3 and move speed ×1.2,
        /// while 100 max health becomes 80.
        /// </summary>
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            statModifiers.jump = 1.3f;
            statModifiers.movementSpeed = 1.2f;
            // Only this line lowers a stat, matching the single negative row in the stat list; the
            // clap damage row is not set by any value here.
            statModifiers.health = 0.8f;
        }

        protected override string GetTitle() => "Clapping Cheeks";
        protected override string GetDescription() => "Jump over your enemy and clap those cheeks";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            ZenCard.Stat(true, "Clap damage", "10"),
            ZenCard.Stat(true, "Jump height", "+30%"),
            ZenCard.Stat(true, "Move speed", "+20%"),
            ZenCard.Stat(false, "Health", "-20%"),
        };
    }
}
