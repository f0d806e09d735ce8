/*
 * A card that gives its holder a copy of a random card. When added, it schedules a short delay on
 * the host or offline. It then picks a random teammate who holds cards, or the holder if there is
 * none. It draws from that player's cards until it finds one the holder may take.
 */
using System;
using System.Linq;
using ModdingUtils;
using Photon.Pun;
using UnboundLib;
using EvtaLix.Core;

namespace EvtaLix.Cards
{
    public class DupeTroopCard : ZenCard
    {
        public override void SetupCard(
            CardInfo cardInfo, Gun gun, ApplyCardStats cardStats,
            CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            // This is registered during setup and read back through IsReAdd in OnAddCard.
            AllowReAdd(cardInfo);
        }

        public override void OnAddCard(
            Player player, Gun gun, GunAmmo gunAmmo,
            CharacterData data, HealthHandler health, Gravity gravity,
            Block block, CharacterStatModifiers characterStats)
        {
            // Nothing is copied when IsReAdd reports true.
            if (IsReAdd()) return;
            // Online, only the master client schedules the copy. Other clients stop here.
            if (!PhotonNetwork.OfflineMode && !PhotonNetwork.IsMasterClient)
            {
                return;
            }

            // The copy runs 0.1 seconds later, not inside OnAddCard.
            Plugin.Instance.ExecuteAfterSeconds(0.1f, () => Copy(player));
        }

        private static void Copy(Player player)
        {
            // Candidates are same-team players other than the holder who hold at least one card.
            // Alive status is not checked.
            var mates = PlayerManager.instance.players
                .Where(p => p != null && p != player
                    && p.teamID == player.teamID
                    && p.data.currentCards != null
                    && p.data.currentCards.Count > 0)
                .ToList();

            Player from = mates.Count > 0
                ? mates[UnityEngine.Random.Range(0, mates.Count)]
                : player;

            // The holder may have no cards either, and then nothing happens.
            if (from.data.currentCards == null || from.data.currentCards.Count == 0)
            {
                return;
            }

            // The code makes at most 50 random draws. A draw can pick the same card again. If
            // every draw is rejected, no card is added and nothing is reported.
            for (int attempt = 0; attempt < 50; attempt++)
            {
                CardInfo source = from.data.currentCards[
                    UnityEngine.Random.Range(0, from.data.currentCards.Count)];

                // Skipping "Dupe Troop" by name keeps the card from copying itself, which matters
                // most when drawing from the holder's own cards.
                if (source == null || source.cardName == "Dupe Troop") continue;
                if (!ModdingUtils.Utils.Cards.instance.PlayerIsAllowedCard(player, source)) continue;

                // Only a card that passed the allowed check is added.
                ModdingUtils.Utils.Cards.instance.AddCardToPlayer(player, source, false, "", 0f, 0f, true);
                ModdingUtils.Utils.CardBarUtils.instance.ShowAtEndOfPhase(player, source);
                return;
            }
        }

        protected override string GetTitle() => "Dupe Troop";

        protected override string GetDescription() =>
            "Copy a random card from a random teammate. No teammate? Copy one of your own.";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

        protected override CardThemeColor.CardThemeColorType GetTheme() =>
            CardThemeColor.CardThemeColorType.ColdBlue;

        protected override CardInfoStat[] GetStats()
        {
            return new[] { Stat(true, "Card", "+1 Copy") };
        }
    }
}
