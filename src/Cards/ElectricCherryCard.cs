/*
 * A single-copy card tied to the ElectricCherry effect type through its EffectCard generic
 * argument. Its SetupStats adds half a second of flat reload time and scales damage by 0.8, and
 * GetStats advertises a one-second stun on reload.
 */
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    public class ElectricCherryCard : EffectCard<ElectricCherry>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
            // reloadTimeAdd is a flat 0.5 added to reload time and is shown as +0.5s, unlike the
            // 0.8 damage multiplier, which is shown as -20%.
            gun.reloadTimeAdd = 0.5f;
            gun.damage = 0.8f;
        }

        protected override string GetTitle() => "Electric Cherry";
        protected override string GetDescription() => " ";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Reload stun", "1s"),
                Stat(false, "Reload time", "+0.5s"),
                Stat(false, "Damage", "-20%"),
            };
        }
    }
}
