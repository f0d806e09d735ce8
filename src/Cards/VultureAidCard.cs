/*
 * A stackable card that adds five rounds of ammo at the cost of a longer reload. All of it is set
 * in SetupCard.
 */
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Cards
{
    public class VultureAidCard : ZenCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            // ammo 5 is a flat count listed as +5, while reloadTime 1.15 is a multiplier listed as
            // -15% reload speed.
            gun.ammo = 5;
            gun.reloadTime = 1.15f;
        }

        protected override string GetTitle() => "Vulture Aid";
        protected override string GetDescription() => " ";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.NatureBrown;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Ammo", "+5"),
                Stat(false, "Reload speed", "-15%"),
            };
        }
    }
}
