/*
 * Defines a non-stackable Uncommon card bound to the Meth effect type. At setup it gives a small
 * flat movement boost and more damage in exchange for less health.
 */
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    // Move constantly and go faster and faster. Stop and you slow down.
    public class MethCard : EffectCard<Meth>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;

            // The factors map to the stat lines: movement 1.05 is "+5%", health 0.85 is "-15%" and
            // damage 1.15 is "+15%".
            statModifiers.movementSpeed = 1.05f;
            statModifiers.health = 0.85f;
            gun.damage = 1.15f;
        }

        protected override string GetTitle() => "Meth";

        protected override string GetDescription() => "You're tweaking. Increased movement speed the longer you run, until you stop.";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Movement speed", "+5%"),
                Stat(true, "Damage", "+15%"),
                Stat(false, "Health", "-15%"),
            };
        }
    }
}
