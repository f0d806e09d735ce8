/*
 * Host-side card gifting, plus the queue of forced draws. Draw picks one of four equally likely
 * rewards and gives matching cards through CardGifts. Rarity is judged by Relative, which reads
 * RarityLib's relativeRarity by reflection and otherwise uses fixed values. Encore copies the
 * newest eligible card in the player's hand after a short delay. ForcedHand holds the cards
 * ForcedHandPatch hands out, one per outermost draw. Prefab finds a card by name, and Allowed asks
 * ModdingUtils whether a player may take it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ModdingUtils.Extensions;
using UnboundLib;
using UnityEngine;
using EvtaLix.Cards;

namespace EvtaLix.Effects
{
    public static class LotteryDraw
    {
        internal static float Relative(CardInfo.Rarity r)
        {
            // Any reflection failure, or a missing type, method or member, falls through to the
            // fixed table.
            try
            {
                Type t = Type.GetType("RarityLib.Utils.RarityUtils, RarityLib");
                MethodInfo m = t == null ? null : t.GetMethod("GetRarityData", new[] { typeof(CardInfo.Rarity) });
                object d = m == null ? null : m.Invoke(null, new object[] { r });
                if (d != null)
                {
                    FieldInfo f = d.GetType().GetField("relativeRarity");
                    if (f != null) return Convert.ToSingle(f.GetValue(d));
                    PropertyInfo p = d.GetType().GetProperty("relativeRarity");
                    if (p != null) return Convert.ToSingle(p.GetValue(d, null));
                }
            }
            catch { }
            // Fixed fallback: Common 1, Uncommon 0.4, anything else 0.1.
            switch (r)
            {
                case CardInfo.Rarity.Common: return 1f;
                case CardInfo.Rarity.Uncommon: return 0.4f;
                default: return 0.1f;
            }
        }

        internal static bool RareOrBetter(CardInfo c)
        {
            // Lower values are rarer, so a rarity counts when its value is at most Rare's plus a
            // small tolerance. With the fallback table, every rarity other than Common and
            // Uncommon gives 0.1 and qualifies.
            return c.rarity == CardInfo.Rarity.Rare || Relative(c.rarity) <= Relative(CardInfo.Rarity.Rare) + 0.0001f;
        }

        internal static bool Special(CardInfo c)
        {
            // A null card counts as special, so the gift filters never choose one.
            return c == null
                || BarChoice.IsChooser(c)
                || DoubleJeopardy.IsDoubleJeopardy(c)
                || c.GetComponent<MulliganCard>() != null
                || c.GetComponent<LotteryCard>() != null
                || c.GetComponent<EncoreCard>() != null;
        }

        public static void Draw(Player player)
        {
            // Only the host, or an offline game, hands out cards.
            if (!Photon.Pun.PhotonNetwork.OfflineMode && !Photon.Pun.PhotonNetwork.IsMasterClient)
                return;

            // The integer Range excludes 4, so cases 0 to 3 each have a one-in-four chance.
            switch (UnityEngine.Random.Range(0, 4))
            {
                case 0:
                    CardGifts.Give(player, 3, c => c.rarity == CardInfo.Rarity.Common && !Special(c));
                    break;
                case 1:
                    CardGifts.Give(player, 2, c => c.rarity == CardInfo.Rarity.Uncommon && !Special(c));
                    break;
                case 2:
                    CardGifts.Give(player, 1, c => RareOrBetter(c) && !Special(c));
                    break;
                default:
                    CardInfo.Rarity? legendary = LegendaryGift.Legendary();
                    // When LegendaryGift reports no legendary rarity, a Rare is given instead.
                    CardGifts.Give(player, 1, c => !Special(c) && (legendary != null ? c.rarity == legendary.Value : c.rarity == CardInfo.Rarity.Rare));
                    break;
            }
        }

        /// <summary>Gives the player another copy of their most recently gathered Common or
        /// Uncommon card that allows duplicates.  Host side only, and deferred by a moment.</summary>
        public static void Encore(Player player)
        {
            if (!Photon.Pun.PhotonNetwork.OfflineMode && !Photon.Pun.PhotonNetwork.IsMasterClient)
                return;

            Plugin.Instance.ExecuteAfterSeconds(0.15f, delegate
            {
                List<CardInfo> cards = player != null ? player.data.currentCards : null;
                if (cards == null) return;
                var encore = default(CardInfo);
                // Scans from the end of the hand, so the latest eligible card wins.
                for (int i = cards.Count - 1; i >= 0; i--)
                {
                    CardInfo c = cards[i];
                    if (c == null || Special(c) || !c.allowMultiple) continue;
                    if (c.rarity != CardInfo.Rarity.Common && c.rarity != CardInfo.Rarity.Uncommon) continue;
                    bool reassignable = true;
                    // If reading the extra data throws, the card is treated as reassignable.
                    try { reassignable = c.GetAdditionalData().canBeReassigned; } catch { }
                    if (!reassignable) continue;
                    encore = c;
                    break;
                }
                if (encore == null) return;

                ModdingUtils.Utils.Cards.instance.AddCardToPlayer(player, encore, false, "", 0f, 0f, true);
                ModdingUtils.Utils.CardBarUtils.instance.ShowAtEndOfPhase(player, encore);
            });
        }
    }

    /// <summary>The next few card draws are handed out exactly as queued.</summary>
    public static class ForcedHand
    {
        private static readonly List<CardInfo> queue = new List<CardInfo>();

        public static void Set(List<CardInfo> cards)
        {
            // Any earlier queue is dropped, and a null list leaves the queue empty.
            queue.Clear();
            if (cards == null) return;
            var seen = new System.Collections.Generic.HashSet<string>();
            foreach (CardInfo c in cards)
            {
                // Cards with a repeated name are skipped and the first is kept, so [A, B, A]
                // queues A then B.
                if (c == null || !seen.Add(c.cardName)) continue;
                queue.Add(c);
            }
        }

        public static void Clear()
        {
            queue.Clear();
        }

        internal static GameObject Next()
        {
            // Takes from the front and skips null entries. An empty queue returns null, which
            // keeps the normal draw.
            while (queue.Count > 0)
            {
                CardInfo c = queue[0];
                queue.RemoveAt(0);
                if (c != null) return c.gameObject;
            }
            return null;
        }

        internal static CardInfo Prefab(string name)
        {
            CardInfo[] cards = CardChoice.instance != null ? CardChoice.instance.cards : null;
            if (cards == null || string.IsNullOrEmpty(name)) return null;
            // Returns the first card with a matching name, or null when none matches or there is
            // no card list.
            return cards.FirstOrDefault(c => c != null && c.cardName == name);
        }

        internal static bool Allowed(Player p, CardInfo c)
        {
            // A check that throws counts as allowed.
            try { return ModdingUtils.Utils.Cards.instance.PlayerIsAllowedCard(p, c); }
            catch { return true; }
        }
    }
}
