/*
 * Defines a stackable Uncommon card of two stat factors that trade movement speed for faster
 * reloading.
 */
using EvtaLix.Core;

namespace EvtaLix.Cards
{
    public class TortoiseCard : ZenCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;

            // 0.6 cuts reload time to 60%, listed as the positive "Reload speed -40%" line.
            // Movement 0.7 below is the "-30%" line.
            gun.reloadTime = 0.6f;

            statModifiers.movementSpeed = 0.7f;
        }

        protected override string GetTitle() => "Tortoise";

        protected override string GetDescription() => "Slow and steady...";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.NatureBrown;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Reload speed", "-40%"),
                Stat(false, "Move speed", "-30%"),
            };
        }
    }
}
