/*
 * A card that grants the PetrificusTotalus homing spell through EffectCard<T>, paid for with a
 * longer block cooldown.
 */
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    public class PetrificusTotalusCard : EffectCard<PetrificusTotalus>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // The 1.1 multiplier is what the stat row shows as "+10%"; the "1.5s" and "5s" rows
            // repeat StoneTime and CooldownSeconds.
            block.cdMultiplier = 1.1f;
        }

        protected override string GetTitle() => "Petrificus Totalus";
        protected override string GetDescription() => "Blocking casts a homing body-bind curse that turns the enemy to stone.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
        protected override CardInfoStat[] GetStats() => new[] { ZenCard.Stat(true, "Stone", "1.5s"), ZenCard.Stat(false, "Cooldown", "5s"), ZenCard.Stat(false, "Block cooldown", "+10%") };
    }
}
