/*
 * Binds the Momo behavior to a Rare card that changes no stats itself.
 */
using UnityEngine.UI;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    public class MomoCard : EffectCard<Momo>
    {
        protected override string GetTitle() => "Momo";
        protected override string GetDescription() => "OOH OOH AH AHH! Monke see. Monke do. <color=#ff5c57>Monke yeet.</color>";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
        /// <summary>
        /// The "Monkey" knockback and 10s cooldown are display text; neither is set in this class.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] { Stat(true, "Knockback", "Monkey"), Stat(false, "Cooldown", "10s") };
    }
}
