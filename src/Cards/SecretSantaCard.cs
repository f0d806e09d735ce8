/*
 * Defines a stackable Uncommon card that, on a first add, gives its owner one random Rare and
 * every other player one random Common through CardGifts.Give. The owner's filter also rejects
 * LotteryDraw.Special cards and any card carrying SecretSantaCard. The owner's gift is given
 * first. SetupCard registers re-adds and OnAddCard returns early on one, so a re-add hands out
 * nothing.
 */
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    // You get a present, and so does everyone else.
    public class SecretSantaCard : ZenCard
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

            // You get a Rare...
            CardGifts.Give(
                player,
                1,
                c => c.rarity == CardInfo.Rarity.Rare && !LotteryDraw.Special(c) && c.GetComponent<SecretSantaCard>() == null);

            // ...and everyone else gets a Common.
            foreach (Player other in PlayerManager.instance.players.ToArray())
            {
                // Null entries are skipped, and so is the owner, who must not also get a Common.
                // With four players, the owner gets one Rare and the other three get one Common
                // each. The loop walks a ToArray copy, so a change to the player list during
                // gifting cannot disturb it.
                if (other != null && other != player)
                {
                    // This filter keeps Commons that LotteryDraw.Special does not flag. It has no
                    // SecretSantaCard check, but this card is Uncommon and could never pass the
                    // Common test anyway.
                    CardGifts.Give(
                        other,
                        1,
                        c => c.rarity == CardInfo.Rarity.Common && !LotteryDraw.Special(c));
                }
            }
        }

        protected override string GetTitle() => "Secret Santa";

        protected override string GetDescription() => "Everyone gets a present! You get a random Rare, everyone else gets a random Common.";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(false, " ", " "),
            };
        }
    }
}
