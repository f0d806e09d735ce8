/*
 * Defines a non-stackable Rare card bound to the Pokeball effect type, with no stat changes at
 * setup.
 */
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    // Throw a ball at an enemy. Might catch, might not.
    public class PokeballCard : EffectCard<Pokeball>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
        }

        protected override string GetTitle() => "Pokeball";

        protected override string GetDescription() => "Throw it at an enemy. Gotta catch 'em all.";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;

        protected override CardInfoStat[] GetStats()
        {
            // The F key, 10% catch and 90% escape are display strings. The two chances sum to
            // 100%, and nothing in this class rolls them.
            return new CardInfoStat[]
            {
                Stat(true, "with F", "Throw"),
                Stat(true, "Catch", "10%"),
                Stat(true, "Escape", "90%"),
            };
        }
    }
}
