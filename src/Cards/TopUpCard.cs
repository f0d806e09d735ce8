/*
 * Defines the stackable Top Up card, a Common plain stat card that adds ammo and a projectile and
 * makes shots faster and quicker to fire.
 */
using UnityEngine;
using UnboundLib;
using UnboundLib.Cards;
using EvtaLix.Core;

namespace EvtaLix.Cards
{
    public class TopUpCard : ZenCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            // ammo and numberOfProjectiles are added counts (+2 and +1). A 5/6 shot delay is the
            // +20% attack speed, and projectileSpeed 1.15 is the +15% bullet speed in GetStats.
            gun.ammo = 2;
            gun.attackSpeed = 5 / 6f;
            gun.projectileSpeed = 1.15f;
            gun.numberOfProjectiles = 1;
            // The 0.04 spread is applied but has no row in GetStats.
            gun.spread = 0.04f;
        }

        protected override string GetTitle()
        {
            return "Top Up";
        }
        protected override string GetDescription()
        {
            return "Fill 'er up.";
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Common;
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.FirepowerYellow;
        }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Ammo", "+2"),
                Stat(true, "Attack speed", "+20%"),
                Stat(true, "Bullet speed", "+15%"),
                Stat(true, "Projectiles", "+1")
            };
        }
    }
}
