/*
 * A card tied to its effect type through the EffectCard generic argument. It sets no stats of its
 * own, so it supplies only the title, description, rarity, theme and stat lines. The bouncing and
 * the hits it describes are not implemented in this class.
 */
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    public class NokiaCard : EffectCard<Nokia>
    {
        protected override string GetTitle() => "Nokia";
        protected override string GetDescription() => "This card can't break. It bounces off walls and the screen edges 30 times, smacking enemies.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Damage per hit", "25% of gun"),
                Stat(true, "Knockback", "+650%"),
                Stat(false, "Cooldown", "6s"),
            };
        }
    }
}
