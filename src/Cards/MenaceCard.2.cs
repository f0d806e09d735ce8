/*
 * Card whose setup only makes it stackable; it changes no stats of the player who picks it, and
 * nothing in this class touches enemies.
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
    public class MenaceCard : ZenCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // allowMultiple true lets the same player pick Menace again in later rounds.
            cardInfo.allowMultiple = true;
        }

        protected override string GetTitle() => "Menace";
        protected override string GetDescription() => "Pick a stat. Every enemy has it reset to default.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            ZenCard.Stat(true, "Enemy stat", "Reset"),
        };
    }
}
