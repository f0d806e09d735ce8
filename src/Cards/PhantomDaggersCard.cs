/*
 * A card tied to the PhantomDaggers effect type through EffectCard. SetupStats only shortens the
 * block cooldown; the dagger summoning and throwing described in the text are not implemented in
 * this class.
 */
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    public class PhantomDaggersCard : EffectCard<PhantomDaggers>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // cdMultiplier 0.8 appears in GetStats as Block cooldown -20%. This is the card's only
            // stat change, alongside the 5-dagger and +2-per-copy line that GetStats advertises.
            block.cdMultiplier = 0.8f;
        }

        protected override string GetTitle() => "Phantom Daggers";
        protected override string GetDescription() => "Block to summon 5 daggers at your cursor. Block again to send them at your cursor - 25 damage each & inflicting purple poison.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Daggers", "5 (+2 per copy)"),
                Stat(true, "Block cooldown", "-20%"),
                Stat(false, "Cooldown", "5s"),
            };
        }
    }
}
