/*
 * Registers the Hallucinations card, a single-copy Rare card whose per-round behaviour lives in
 * the Hallucinations effect type; this file only sets the card's settings and text.
 */
using UnityEngine;
using UnboundLib;
using UnboundLib.Cards;
using ModdingUtils.Utils;
using EvtaLix.Core;

namespace EvtaLix.Cards
{
    public class HallucinationsCard : EffectCard<EvtaLix.Effects.Hallucinations>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // allowMultiple false keeps this card to one copy per player.
            cardInfo.allowMultiple = false;
        }

        protected override string GetTitle()
        {
            return "Hallucinations";
        }
        protected override string GetDescription()
        {
            return "Every round, a random enemy starts seeing things.";
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Rare;
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.EvilPurple;
        }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "go insane", "Enemies")
            };
        }
    }
}
