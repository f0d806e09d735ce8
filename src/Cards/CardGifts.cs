using System;
using System.Linq;
using UnboundLib;
using UnboundLib.Cards;
using Photon.Pun;
using ModdingUtils.Utils;

namespace EvtaLix.Cards
{
    // common helper for "give a random card when picked" cards.
    // runs on the host only; skips NoRandom-category cards.
    internal static class CardGifts
    {
        // give `count` extra random cards to `player`, chosen from cards `allowed` (and not "NoRandom"-category ones)
        // `source` only labels the caller; `onGiven` is told each card given.
        public static void Give(Player player, int count, Func<CardInfo, bool> allowed, string source = null, Action<CardInfo> onGiven = null)
        {
            // Clients return at once; only the host or an offline game rolls the random cards,
            // which keeps every player's gifts identical.
            if (!(PhotonNetwork.OfflineMode || PhotonNetwork.IsMasterClient)) return;

            // a tick later, so the host's picked-cards list has our card in it already
            UnboundLib.ExtensionMethods.ExecuteAfterSeconds(Plugin.Instance, 0.1f, () =>
            {
                CharacterData data = player.data;
                // Stops early when no card fits, so fewer than count cards may be given.
                for (int i = 0; i < count; i++)
                {
                    // The condition rejects null, disallowed and NoRandom cards; 1000 is the limit
                    // passed to the random search.
                    CardInfo card = ModdingUtils.Utils.Cards.instance.NORARITY_GetRandomCardWithCondition(
                        player, data.weaponHandler.gun, data.weaponHandler.gun.GetComponentInChildren<GunAmmo>(),
                        data, data.healthHandler, player.GetComponent<Gravity>(), data.block, data.stats,
                        (CardInfo c, Player p, Gun g, GunAmmo ga, CharacterData cd, HealthHandler h, Gravity gr, Block b, CharacterStatModifiers s) =>
                        {
                            if (c == null) return false;
                            if (!allowed(c)) return false;
                            return !NoRandom(c);
                        }, 1000);
                    if (card == null) return;

                    ModdingUtils.Utils.Cards.instance.AddCardToPlayer(player, card, false, "", 0f, 0f, true);
                    ModdingUtils.Utils.CardBarUtils.instance.ShowAtEndOfPhase(player, card);
                    onGiven?.Invoke(card);
                }
            });
        }

        private static bool NoRandom(CardInfo c)
        {
            // A card with no category list counts as allowed.
            if (c.categories == null) return false;
            return c.categories.Any(cat => cat != null && cat.name == "NoRandom");
        }

        public static bool IsZen(CardInfo c)
        {
            // A card is a Zen card when its CustomCard type lives in this plugin's assembly, so
            // the check does not rely on card names.
            CustomCard custom = c.GetComponent<CustomCard>();
            return custom != null && (object)custom.GetType().Assembly == typeof(Plugin).Assembly;
        }
    }
}
