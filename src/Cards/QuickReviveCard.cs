/*
 * A card tied to the QuickRevive effect type through EffectCard. SetupStats grants one extra
 * respawn at the cost of 20% health. The weakened state after reviving that the description names
 * is not applied here.
 */
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    public class QuickReviveCard : EffectCard<QuickRevive>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // respawns is an integer count, so 1 means one extra revive, listed as +1. Health 0.8
            // is listed as -20%.
            statModifiers.respawns = 1;
            statModifiers.health = 0.8f;
        }
        protected override string GetTitle() => "Quick Revive";
        protected override string GetDescription() => "Come back weaker: half health, damage and bullet speed until the point ends.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Revive", "+1"),
                Stat(false, "Health", "-20%"),
            };
        }
    }
}
