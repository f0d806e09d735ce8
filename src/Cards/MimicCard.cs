/*
 * On the first addition, the card waits 0.2 seconds and then, on the master client or offline,
 * collects the newest card of every other player, skipping Mimic cards. It trims that list to
 * three at random and grants the cards to the holder one at a time through a coroutine. Meanwhile
 * every client records a short copy window, which WaitForCopies lets callers wait out.
 */
using System.Collections;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using UnboundLib;
using UnboundLib.GameModes;
using EvtaLix.Core;

namespace EvtaLix.Cards
{
    public class MimicCard : ZenCard
    {
        public const int MaxCopies = 3;

        // Set when the card is added; waits on it are capped at three seconds of real time.
        private static float copiesUntil;

        /// <summary>
        /// Yields one frame at a time until the copy window has passed or three real seconds have
        /// elapsed, whichever comes first; if no window is open it ends at once.
        /// </summary>
        internal static IEnumerator WaitForCopies()
        {
            float cap = Time.realtimeSinceStartup + 3f;
            while (Time.realtimeSinceStartup < copiesUntil && Time.realtimeSinceStartup < cap)
                yield return null;
        }

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats,
            CharacterStatModifiers statModifiers, Block block)
        {
            // Allowing multiple copies and re-adds lets the card stack, and re-adds then skip the
            // copy logic in OnAddCard.
            cardInfo.allowMultiple = true;
            ZenCard.AllowReAdd(cardInfo);
            gun.damage = 0.8f;
            statModifiers.health = 0.85f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data,
            HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            if (IsReAdd()) return;
            // Copies go to every client; mark the window on each.
            copiesUntil = Time.realtimeSinceStartup + 0.2f + 0.75f + 0.6f;

            // Only one machine picks and grants the copies, so online clients that are not the
            // master stop here.
            if (!PhotonNetwork.OfflineMode && !PhotonNetwork.IsMasterClient) return;
            ExtensionMethods.ExecuteAfterSeconds(Plugin.Instance, 0.2f, () =>
            {
                if (player == null || PlayerManager.instance == null) return;

                var picks = new System.Collections.Generic.List<CardInfo>();
                foreach (Player other in PlayerManager.instance.players)
                {
                    if (other == null || other == player || other.data == null) continue;
                    var cards = other.data.currentCards;
                    if (cards == null || cards.Count == 0) continue;
                    CardInfo newest = cards[cards.Count - 1];
                    // Skipping Mimic cards keeps a copy from chaining into further copies.
                    if (newest == null || newest.GetComponent<MimicCard>() != null) continue; 
                    picks.Add(newest);
                }
                // With five eligible players, the list is shuffled by random keys and the first
                // three are kept; with three or fewer, every pick is used.
                if (picks.Count > MaxCopies)
                    picks = picks.OrderBy(_ => Random.value).Take(MaxCopies).ToList();

                if (picks.Count == 0)
                {
                    Debug.Log("[EvtaLix] Mimic: nobody had a card to copy.");
                    return;
                }

                Plugin.Instance.StartCoroutine(GiveAll(player, picks));
            });
        }

        private static IEnumerator GiveAll(Player player, System.Collections.Generic.List<CardInfo> picks)

        {
            // Cards are granted 0.25 seconds apart in real time; a failed grant is logged and the
            // loop moves on, while a destroyed player ends it.
            foreach (CardInfo card in picks)
            {
                if (player == null) break;
                try
                {
                    ModdingUtils.Utils.Cards.instance.AddCardToPlayer(player, card, false, "", 0f, 0f, true);
                }
                catch (System.Exception e)
                {
                    Debug.LogWarning($"[EvtaLix] Mimic copy of {card.cardName} failed: {e.Message}");
                }
                yield return new WaitForSecondsRealtime(0.25f);
            }
        }

        protected override string GetTitle() => "Mimic";
        protected override string GetDescription() =>
            "Copy the newest card of every other player and keep the copies (up to 3).";
        protected override CardInfo.Rarity GetRarity() => 
            ZenCard.ExtraRarity("Epic", CardInfo.Rarity.Rare);
        protected override CardThemeColor.CardThemeColorType GetTheme() =>
            CardThemeColor.CardThemeColorType.EvilPurple;

        protected override CardInfoStat[] GetStats() => new[]
        {
            ZenCard.Stat(true, "Cards", "Max of 3"),
            ZenCard.Stat(false, "Damage", "-20%"),
            ZenCard.Stat(false, "Health", "-15%")
        };
    }
}
