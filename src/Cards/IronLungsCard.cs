/*
 * Defines a stackable Common card that adds flat ammo and raises health and reload speed. Its
 * description is a single space, so the stat lines carry all of the card's text.
 */
using EvtaLix.Core;

namespace EvtaLix.Cards
{
    // Extra ammo, health and reload speed.
    public class IronLungsCard : ZenCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;

            // ammo is the flat "+3" on the stat line, while health and reloadTime below are
            // factors. 1.2 gives "+20%" health, and 0.8 cuts reload time to 80%, shown as "+20%"
            // reload speed.
            gun.ammo = 3;
            statModifiers.health = 1.2f;
            gun.reloadTime = 0.8f;
        }

        protected override string GetTitle() => "Iron Lungs";

        protected override string GetDescription() => " ";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Ammo", "+3"),
                Stat(true, "Health", "+20%"),
                Stat(true, "Reload speed", "+20%"),
            };
        }
    }
}
