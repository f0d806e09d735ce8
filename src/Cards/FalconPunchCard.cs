/*
 * Defines a non-stackable Rare card bound to the FalconPunch effect type. It changes no stats, and
 * its stat lines only tell the player about the V-key punch, its 90 damage and its 10 s cooldown.
 */
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    // Wind up, then rocket forward and send the first enemy flying.
    public class FalconPunchCard : EffectCard<FalconPunch>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Only the stacking flag is set here; this class alters no gun, block or character
            // value, so the three stat lines are display text.
            cardInfo.allowMultiple = false;
        }

        protected override string GetTitle() => "Falcon Punch";

        protected override string GetDescription() => "Wind up a flaming punch, then rocket forward and send the first enemy you hit flying.";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "with V", "Punch"),
                Stat(true, "Punch dmg", "90"),
                Stat(false, "Cooldown", "10s"),
            };
        }
    }
}
