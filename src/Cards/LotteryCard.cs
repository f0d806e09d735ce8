/*
 * Defines a stackable Rare card that changes no stats and whose only effect is a call to
 * LotteryDraw.Draw on a first add. SetupCard registers the card for re-adds. The IsReAdd guard in
 * OnAddCard keeps a re-add from drawing a second prize.
 */
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    // Scratch card: 3 Common, 2 Uncommon, 1 Rare (or better),
    // or 1 Legendary: the jackpot.
    public class LotteryCard : ZenCard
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

            // The prize tiers in the description are not picked here; this call is the card's
            // whole hand-off to LotteryDraw, with the player as its only argument.
            LotteryDraw.Draw(player);
        }

        protected override string GetTitle() => "Lottery";

        protected override string GetDescription() => "Scratch and win! You get 3 Commons, 2 Uncommons, 1 Rare (or better) or 1 <color=#FFF885>Legendary</color>. Totally random.";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Prize", "???"),
            };
        }
    }
}
