/*
 * A stackable card that adds one projectile at a small cost in spread. It works only through stat
 * values set in SetupCard and has no add or remove hooks.
 */
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    public class DoubleTapCard : ZenCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            // GetStats shows numberOfProjectiles 1 as +1 projectile and spread 0.1 as +10% spread,
            // so each value is an added amount rather than a total.
            gun.numberOfProjectiles = 1;
            gun.spread = 0.1f;
        }

        protected override string GetTitle() => "Double Tap";
        protected override string GetDescription() => " ";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Projectiles", "+1"),
                Stat(false, "Spread", "+10%"),
            };
        }
    }
}
