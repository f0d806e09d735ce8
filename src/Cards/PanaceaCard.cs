/*
 * Defines the Panacea card, which sets flat regen, health and lifesteal in SetupStats and pairs
 * them with the PanaceaRegen effect type.
 */
using UnityEngine;
using UnboundLib;
using UnboundLib.Cards;
using ModdingUtils.Utils;
using EvtaLix.Core;

namespace EvtaLix.Cards
{
    public class PanaceaCard : EffectCard<EvtaLix.Effects.PanaceaRegen>
    {
        /// <summary>
        /// allowMultiple is not set here, so the base class decides whether the card can be taken
        /// twice.
        /// </summary>
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Only three modifiers are set: regen 10 (+10 HP/s), health 1.5 (+50%) and lifeSteal
            // 0.25 (+25%). The max-HP regen and bounce rows in GetStats are not applied by this
            // class.
            statModifiers.regen = 10;
            statModifiers.health = 1.5f;
            statModifiers.lifeSteal = 0.25f;
        }

        protected override string GetTitle()
        {
            return "Panacea";
        }
        protected override string GetDescription()
        {
            return "Goddess of Health";
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Rare;
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.NatureBrown;
        }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Regen", "+10 HP/s"),
                Stat(true, "Regen", "+1% max HP/s"),
                Stat(true, "Health", "+50%"),
                Stat(true, "Lifesteal", "+25%"),
                Stat(false, "Bounces", "None, ever")
            };
        }
    }
}
