// Stand-in for ModdingUtils.Utils.Cards/CardBarUtils/PlayerStatus: giving and taking cards as a pick does, the card bar.
using System;
using System.Collections.Generic;
using System.Linq;
using ModdingUtils.Extensions;
using UnboundLib.Cards;
using UnityEngine;

namespace ModdingUtils.Utils
{
    public class Cards
    {
        public static readonly Cards instance = new Cards();

        internal readonly List<CardInfo> hiddenCards = new List<CardInfo>();
        private readonly List<Func<Player, CardInfo, bool>> cardValidationFunctions = new List<Func<Player, CardInfo, bool>>();
        private readonly List<Action<Player, CardInfo, int>> removalCallbacks = new List<Action<Player, CardInfo, int>>();

        private struct Parts
        {
            public Gun gun; public GunAmmo gunAmmo; public CharacterData data; public HealthHandler health;
            public Gravity gravity; public Block block; public CharacterStatModifiers stats;
        }

        private static Parts PartsOf(Player player)
        {
            var d = player.data;
            var gun = d.weaponHandler != null ? d.weaponHandler.gun : player.GetComponentInChildren<Gun>();
            return new Parts
            {
                gun = gun, gunAmmo = gun != null ? gun.GetComponentInChildren<GunAmmo>() : null, data = d,
                health = d.healthHandler, gravity = player.GetComponent<Gravity>(), block = d.block, stats = d.stats,
            };
        }

        // Gives the card: it joins currentCards, its stats apply, OnAddCard runs (on a reassign only if the card allows it).
        public void AddCardToPlayer(Player player, CardInfo card, bool reassign = false, string twoLetterCode = "",
            float forceDisplay = 0f, float forceDisplayDelay = 0f, bool addToCardBar = true)
        {
            // In this stub twoLetterCode, forceDisplay and forceDisplayDelay are ignored, and the
            // card is applied at once on the local side only; ModdingUtils uses them when showing
            // the card on the bar, and in an online game it also sends the card to the other
            // clients.
            if (player == null || card == null) return;
            player.data.currentCards.Add(card);
            var stats = card.GetComponent<ApplyCardStats>();
            if (stats != null) stats.ApplyTo(player);
            var custom = card.GetComponent<CustomCard>();
            if (custom != null && (!reassign || card.GetAdditionalData().canBeReassigned))
            {
                var p = PartsOf(player);
                if (reassign) custom.OnReassignCard(player, p.gun, p.gunAmmo, p.data, p.health, p.gravity, p.block, p.stats);
                custom.OnAddCard(player, p.gun, p.gunAmmo, p.data, p.health, p.gravity, p.block, p.stats);
            }
            if (addToCardBar) CardBarUtils.instance.AddToBar(player, card);
        }

        // Takes cards back as ModdingUtils does: every card off (OnRemoveCard, then the game's Player.FullReset puts the
        // stats back to base), the removal callbacks, then the kept cards given again as a reassign; their bar squares go.
        public CardInfo RemoveCardFromPlayer(Player player, int idx) => RemoveCardsFromPlayer(player, new[] { idx }).FirstOrDefault();

        public CardInfo[] RemoveCardsFromPlayer(Player player, int[] indices)
        {
            var list = player.data.currentCards.ToList();
            var gone = indices.Where(i => i >= 0 && i < list.Count).Distinct().OrderBy(i => i).ToArray();
            if (gone.Length == 0) return new CardInfo[0];
            Wipe(player);
            foreach (int i in gone) foreach (var cb in removalCallbacks.ToArray()) cb(player, list[i], i);
            for (int i = 0; i < list.Count; i++) if (!gone.Contains(i)) AddCardToPlayer(player, list[i], true, "", 0f, 0f, false);
            foreach (int i in gone) CardBarUtils.instance.RemoveFromBar(player, list[i]);
            return gone.Select(i => list[i]).ToArray();
        }

        public CardInfo[] RemoveAllCardsFromPlayer(Player player, bool clearBar = true)
        {
            var removed = player.data.currentCards.ToArray();
            Wipe(player);
            if (clearBar) CardBarUtils.instance.ClearCardBar(player);
            return removed;
        }

        private static void Wipe(Player player)
        {
            var p = PartsOf(player);
            foreach (var card in player.data.currentCards.ToArray())
                card?.GetComponent<CustomCard>()?.OnRemoveCard(player, p.gun, p.gunAmmo, p.data, p.health, p.gravity, p.block, p.stats);
            player.FullReset();
        }

        public void AddCardValidationFunction(Func<Player, CardInfo, bool> function) => cardValidationFunctions.Add(function);

        // Not hidden, not a second copy of a one-of card, and every validation function agrees.
        public bool PlayerIsAllowedCard(Player player, CardInfo card)
        {
            if (card == null || hiddenCards.Contains(card)) return false;
            if (player != null && !card.allowMultiple && player.data.currentCards.Any(c => c != null && c.cardName == card.cardName)) return false;
            return cardValidationFunctions.All(f => f(player, card));
        }

        // Hidden cards leave the draw pool; only code gives them.
        public void AddHiddenCard(CardInfo card)
        {
            if (card == null || hiddenCards.Contains(card)) return;
            hiddenCards.Add(card);
            var choice = CardChoice.instance;
            if (choice != null && choice.cards != null) choice.cards = choice.cards.Where(c => c != card).ToArray();
        }

        // A random drawable card that the player may have and that meets the condition; null when none does.
        public CardInfo NORARITY_GetRandomCardWithCondition(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data,
            HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats,
            Func<CardInfo, Player, Gun, GunAmmo, CharacterData, HealthHandler, Gravity, Block, CharacterStatModifiers, bool> condition,
            int maxattempts = 1000)
        {
            // In this stub maxattempts is ignored, because it filters the whole pool first and
            // picks one allowed card at random; ModdingUtils instead draws random cards until one
            // meets the condition, giving up after maxattempts tries.
            var pool = (CardChoice.instance?.cards ?? new CardInfo[0])
                .Where(c => c != null && PlayerIsAllowedCard(player, c)
                    && (condition == null || condition(c, player, gun, gunAmmo, data, health, gravity, block, characterStats)))
                .ToList();
            return pool.Count == 0 ? null : pool[UnityEngine.Random.Range(0, pool.Count)];
        }
    }

    // Each player's card bar (the game's CardBar): one square with a CardBarButton per card shown.
    public class CardBarUtils
    {
        public static readonly CardBarUtils instance = new CardBarUtils();

        private readonly Dictionary<int, CardBar> bars = new Dictionary<int, CardBar>();
        private readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
        // Cards shown to everyone at the end of the pick phase, in order.
        public readonly List<KeyValuePair<Player, CardInfo>> shownAtEndOfPhase = new List<KeyValuePair<Player, CardInfo>>();

        private CardBar Bar(int playerID)
        {
            if (!bars.TryGetValue(playerID, out var bar) || bar == null)
                bars[playerID] = bar = new GameObject("CardBar " + playerID, typeof(RectTransform)).AddComponent<CardBar>();
            return bar;
        }

        internal void AddToBar(Player player, CardInfo card) => Bar(player.playerID).AddCard(card);

        internal void RemoveFromBar(Player player, CardInfo card)
        {
            var button = Bar(player.playerID).Buttons().LastOrDefault(b => b.Card == card);
            if (button != null) UnityEngine.Object.DestroyImmediate(button.gameObject);
        }

        public GameObject[] GetCardBarSquares(int playerID)
        {
            var bar = Bar(playerID).transform;
            var list = new List<GameObject>();
            for (int i = 0; i < bar.childCount; i++) list.Add(bar.GetChild(i).gameObject);
            return list.ToArray();
        }

        public Color GetPlayersBarColor(int playerID) => colors.TryGetValue(playerID, out var c) ? c : Color.white;

        public void ChangePlayersBarColor(int playerID, Color color) => colors[playerID] = color;

        public void ClearCardBar(Player player)
        {
            foreach (var sq in GetCardBarSquares(player.playerID)) UnityEngine.Object.DestroyImmediate(sq);
        }

        public void ShowAtEndOfPhase(Player player, CardInfo card)
        {
            if (player != null && card != null) shownAtEndOfPhase.Add(new KeyValuePair<Player, CardInfo>(player, card));
        }
    }

    public static class PlayerStatus
    {
        public static bool PlayerAliveAndSimulated(Player player)
            => player != null && player.data != null && !player.data.dead && player.gameObject.activeInHierarchy;
    }
}

// Nothing of these namespaces is called; the plugin only imports them.
namespace ModdingUtils { internal static class Namespace { } }
namespace ModdingUtils.RoundsEffects { internal static class Namespace { } }
namespace ModdingUtils.GameModes { internal static class Namespace { } }
