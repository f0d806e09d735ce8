/*
 * Defines a non-stackable card titled "Fish" and bound to the Magikarp effect type that speeds
 * reloads and lowers health by 15% each. Its rarity comes from ZenCard.ExtraRarity with the name
 * "Exotic" and Rare as the second argument, not from a built-in rarity.
 */
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    // Throw it. Hilarious until it gets big.
    public class MagikarpCard : EffectCard<Magikarp>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;

            // reloadTime 0.85 is "+15%" reload speed and health 0.85 is "-15%" health. The E key
            // and 10 s cooldown lines are text only.
            gun.reloadTime = 0.85f;
            statModifiers.health = 0.85f;
        }

        protected override string GetTitle() => "Fish";

        protected override string GetDescription() => "Throw fish. Fish flop. Then fish big.";

        protected override CardInfo.Rarity GetRarity() => ZenCard.ExtraRarity("Exotic", CardInfo.Rarity.Rare);

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "with E", "Throw"),
                Stat(true, "Reload speed", "+15%"),
                Stat(false, "Health", "-15%"),
                Stat(false, "Cooldown", "10s"),
            };
        }
    }
}
