/*
 * Defines a non-stackable Rare card bound to the Kirby effect type that changes no stats at setup.
 */
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    // Hold block to inhale bullets. Let go to spit them out.
    public class KirbyCard : EffectCard<Kirby>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
        }

        protected override string GetTitle() => "Kirby";

        protected override string GetDescription() => "Hold block to inhale enemy bullets. Let go to spit them out as a star.";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;

        protected override CardInfoStat[] GetStats()
        {
            // These values are display text only; nothing in this class sets inhale time, cooldown
            // or the 50% bullet damage.
            return new CardInfoStat[]
            {
                Stat(true, "per bullet", "50% dmg"),
                Stat(false, "Inhale", "Max 3s"),
                Stat(false, "Cooldown", "6s"),
            };
        }
    }
}
