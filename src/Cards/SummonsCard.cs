/*
 * Defines a stackable Common card that, on a first add, passes SummonList.Hand to Mulligan.AddHand
 * for the player. This is the same pattern MirrorMatchCard uses, with a different hand source.
 * Re-adds are registered in SetupCard and skipped in OnAddCard, so one pick queues one hand.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    // Pick a summon from a hand of choices. Stackable.
    public class SummonsCard : ZenCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;

            AllowReAdd(cardInfo);
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            if (IsReAdd())
            {
                return;
            }

            // No stats change, so queuing this extra hand is the card's whole effect.
            Mulligan.AddHand(player, SummonList.Hand);
        }

        protected override string GetTitle() => "Summons";

        protected override string GetDescription() => "Pick a summon to fight with you";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Summon Choice", "+1"),
            };
        }
    }
}
