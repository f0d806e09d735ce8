// Stand-in for UnboundLib.Utils.CardManager/Card: every known card by key, with its category and on/off state.
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using UnboundLib.Cards;

namespace UnboundLib.Utils
{
    public class Card
    {
        public string category;
        public bool enabled;
        public CardInfo cardInfo;
        public Card(string category, bool enabled, CardInfo cardInfo)
        { this.category = category; this.enabled = enabled; this.cardInfo = cardInfo; }
    }

    public class CardManager
    {
        // Key: the card's name (a repeat name gets a numeric suffix).
        public static Dictionary<string, Card> cards = new Dictionary<string, Card>();
        public static List<string> categories = new List<string>();
        // Per-category on/off switch, as the toggle-cards menu shows it.
        private static Dictionary<string, ConfigEntry<bool>> categoryBools = new Dictionary<string, ConfigEntry<bool>>();
        private static ConfigFile categoryConfig;

        public static string Register(CardInfo info, string category)
        {
            string key = info.cardName;
            for (int i = 2; cards.ContainsKey(key); i++) key = info.cardName + " " + i;
            cards[key] = new Card(category, true, info);
            if (!categories.Contains(category))
            {
                categories.Add(category);
                // The category switches live only in memory here, whereas UnboundLib binds them in
                // its config file so they persist between runs.
                categoryConfig ??= new ConfigFile(null, false);   // kept in memory
                categoryBools[category] = categoryConfig.Bind("Categories", category, true, "Cards of " + category + " can be drawn.");
            }
            var choice = CardChoice.instance;
            if (choice != null && (choice.cards == null || !choice.cards.Contains(info)))
                choice.cards = (choice.cards ?? new CardInfo[0]).Concat(new[] { info }).ToArray();
            return key;
        }

        // The game's own cards (already in CardChoice) join under "Vanilla", once.
        public static void RegisterVanilla()
        {
            if (categories.Contains("Vanilla") || CardChoice.instance == null || CardChoice.instance.cards == null) return;
            foreach (var info in CardChoice.instance.cards.ToArray())
                if (info != null && info.GetComponent<CustomCard>() == null) Register(info, "Vanilla");
        }

        public static bool TryGetCategoryFlag(string category, out ConfigEntry<bool> flag) => categoryBools.TryGetValue(category, out flag);

        public static Card GetCard(CardInfo info) => cards.Values.FirstOrDefault(c => c.cardInfo == info);

        public static void EnableCard(CardInfo cardInfo, bool saved = true)
        {
            var card = GetCard(cardInfo);
            if (card != null) card.enabled = true;
            var choice = CardChoice.instance;
            if (choice != null && !(choice.cards ?? new CardInfo[0]).Contains(cardInfo)
                && !ModdingUtils.Utils.Cards.instance.hiddenCards.Contains(cardInfo))
                choice.cards = (choice.cards ?? new CardInfo[0]).Concat(new[] { cardInfo }).ToArray();
        }

        public static void DisableCard(CardInfo cardInfo, bool saved = true)
        {
            var card = GetCard(cardInfo);
            if (card != null) card.enabled = false;
            var choice = CardChoice.instance;
            if (choice != null && choice.cards != null) choice.cards = choice.cards.Where(c => c != cardInfo).ToArray();
        }
    }
}
