/*
 * Implements the Dupe Troop card. On pick, the player gets a copy of a card held by another player
 * on the same team, or one of their own cards when no teammate holds any. OnAddCard hands the work
 * to Copy, on the host only and after a 0.1 second delay. Copy picks the source player, then
 * samples that player's cards until it finds one the receiver may hold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnboundLib;
using UnboundLib.Cards;
using Photon.Pun;
using UnityEngine;
using ModdingUtils.Utils;
using UnityEngine.UI;
using EvtaLix.Core;

namespace EvtaLix.Cards
{
    // DUPE TROOP - if there are teammates, copy the card of a random one of them
    // if you are the sole remaining member of your team, copy a card from yourself
    public class DupeTroopCard : ZenCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Only the host, or an offline game, runs the copy, so the random source and card are
            // chosen once rather than separately by each client.
            if (PhotonNetwork.OfflineMode || PhotonNetwork.IsMasterClient)
            {
                UnboundLib.ExtensionMethods.ExecuteAfterSeconds(Plugin.Instance, 0.1f, () => { Copy(player); });
            }
        }

        private static void Copy(Player player)
        {
            // A teammate counts only if it is a non-null player other than this one, with the same
            // teamID and at least one card. For example, when every player is on their own team,
            // the list is empty and the player copies from themselves.
            List<Player> teammates = PlayerManager.instance.players
                .Where(p => p != null && p != player && p.teamID == player.teamID && p.data.currentCards != null && p.data.currentCards.Count > 0)
                .ToList();

            // no teammates? copy one of my own cards instead
            Player source = teammates.Count > 0 ? teammates[UnityEngine.Random.Range(0, teammates.Count)] : player;

            // Reached when the fallback chose the player and they hold no cards; nothing is given.
            if (source.data.currentCards == null || source.data.currentCards.Count == 0) return;

            // shuffle through the source's cards, skipping the obviously pointless ones
            for (int attempt = 0; attempt < 50; attempt++)
            {
                // Draws with replacement, up to 50 times, from the one chosen source. If every
                // draw is rejected, for example when a player's only cards are Dupe Troop copies,
                // no card is given and no other teammate is tried.
                CardInfo card = source.data.currentCards[UnityEngine.Random.Range(0, source.data.currentCards.Count)];
                if (card == null) continue;
                if (card.cardName == "Dupe Troop") continue; // no recursion
                if (!ModdingUtils.Utils.Cards.instance.PlayerIsAllowedCard(player, card)) continue;

                ModdingUtils.Utils.Cards.instance.AddCardToPlayer(player, card, false, "", 0f, 0f, true);
                ModdingUtils.Utils.CardBarUtils.instance.ShowAtEndOfPhase(player, card);
                return;
            }
        }

        protected override string GetTitle()
        {
            return "Dupe Troop";
        }
        protected override string GetDescription()
        {
            return "Copy a random card from a random teammate. No teammate? Copy one of your own.";
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Uncommon;
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.ColdBlue;
        }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Card", "+1 Copy")
            };
        }
    }
}
