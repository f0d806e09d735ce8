/*
 * Defines a stackable Common card that trims health to 90% and, on a first add, calls
 * LotteryDraw.Encore for the player. SetupCard registers the card for re-adds, and OnAddCard
 * returns early on one. A single pick therefore triggers Encore once, not again on each re-add.
 */
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    // One more time. Pulls a fresh copy of your last Common or Uncommon.
    public class EncoreCard : ZenCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;

            // 0.9 keeps 90% of health, which the stat line shows as "-10%".
            statModifiers.health = 0.9f;

            AllowReAdd(cardInfo);
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            if (IsReAdd())
            {
                return;
            }

            LotteryDraw.Encore(player);
        }

        protected override string GetTitle() => "Encore";

        protected override string GetDescription() => "One more time! Get a copy of your most recent Common or Uncommon card.";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Copy of last card", "+1"),
                Stat(false, "Health", "-10%"),
            };
        }
    }
}
