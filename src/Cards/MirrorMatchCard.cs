/*
 * Defines a stackable Rare card that, on a first add, passes MirrorMatch.Hand to Mulligan.AddHand
 * for the player. SetupCard registers the card for re-adds and OnAddCard returns early on one, so
 * each real pick queues one such hand.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    // Next hand is all enemy cards.
    public class MirrorMatchCard : ZenCard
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

            // BlackMarketCard calls Mulligan.Add with a rarity; here AddHand takes
            // MirrorMatch.Hand as the hand source. No stats change.
            Mulligan.AddHand(player, MirrorMatch.Hand);
        }

        protected override string GetTitle() => "Mirror Match";

        protected override string GetDescription() => "Your next hand is dealt from your enemies' cards. Copy one for yourself.";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Enemy card", "+1"),
            };
        }
    }
}
