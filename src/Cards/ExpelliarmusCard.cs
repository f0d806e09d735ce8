/*
 * Defines an Uncommon card bound to the Expelliarmus effect type through EffectCard's type
 * argument. Its only stat change is a slower block cooldown, and the rest is display text.
 */
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    // Block to cast a homing spell that silences.
    public class ExpelliarmusCard : EffectCard<Expelliarmus>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // 1.15 lengthens block cooldown by 15%, matching the negative "+15%" stat line. The
            // silence length on the other stat line is text only and is not set in this class.
            block.cdMultiplier = 1.15f;
        }

        protected override string GetTitle() => "Expelliarmus";

        protected override string GetDescription() => "Every block casts a spell that homes in on the closest enemy for 5s. A hit silences them for 2s - they can't shoot.";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Silence", "2s (+0.5s per copy)"),
                Stat(false, "Block cooldown", "+15%")
            };
        }
    }
}
