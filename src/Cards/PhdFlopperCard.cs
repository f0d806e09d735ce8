/*
 * A card tied to the PhdFlopper effect type through EffectCard, which GetStats describes as
 * explosive landings. SetupStats balances it with a health boost and a damage cut.
 */
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    public class PhdFlopperCard : EffectCard<PhdFlopper>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Health 1.15 is shown as +15% and damage 0.85 as -15%, an equal trade in opposite
            // directions.
            statModifiers.health = 1.15f;
            gun.damage = 0.85f;
        }

        protected override string GetTitle() => "PhD Flopper";
        protected override string GetDescription() => " ";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Landing", "Explosive"),
                Stat(true, "Health", "+15%"),
                Stat(false, "Damage", "-15%"),
            };
        }
    }
}
