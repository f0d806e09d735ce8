/*
 * Single-copy card granting the Patrick ability, paired with lower damage and move speed.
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
    public class PatrickCard : EffectCard<Patrick>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Limited to one copy, so the two 0.85 multipliers never compound; two copies would
            // give 0.85 × 0.85 ≈ 0.72.
            cardInfo.allowMultiple = false;

            // Drawback: -15% damage, -15% move speed.
            gun.damage = 0.85f;
            // Both values multiply current stats: 50 damage becomes 42.5 and movement drops to 85%
            // of what it was.
            statModifiers.movementSpeed = 0.85f;
        }

        protected override string GetTitle() => "Patrick";
        protected override string GetDescription() => " ";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            ZenCard.Stat(true, "Leg length", "+500%"),
            ZenCard.Stat(false, "Damage", "-15%"),
            ZenCard.Stat(false, "Move speed", "-15%"),
        };
    }
}
