/*
 * A card tied to its effect type through the EffectCard generic argument, with no stat changes of
 * its own. The falling-car attack it describes is not implemented here.
 */
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    public class OprahCard : EffectCard<Oprah>
    {
        protected override string GetTitle() => "Oprah";
        protected override string GetDescription() => "YOU get a car! And YOU get a car! A car drops out of the sky onto every enemy's head, crushing and stunning them.";
        /// <summary>
        /// The rarity is whatever ExtraRarity returns when given the name Epic and
        /// CardInfo.Rarity.Rare.
        /// </summary>
        protected override CardInfo.Rarity GetRarity() => ExtraRarity("Epic", CardInfo.Rarity.Rare);
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Damage", "30"),
                Stat(true, "Stun", "1.5s"),
                Stat(false, "Cooldown", "8s"),
            };
        }
    }
}
