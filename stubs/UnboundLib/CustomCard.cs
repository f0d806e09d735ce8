// Stand-in for UnboundLib.Cards.CustomCard: the base of every modded card and the card builder.
using System;
using UnboundLib.Utils;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UnboundLib.Cards
{
    public abstract class CustomCard : MonoBehaviour
    {
        public CardInfo cardInfo;

        /// <summary>
        /// Title, description, rarity, theme, stats and art have defaults here (type name, empty,
        /// Common, default theme, no stats, no art), whereas UnboundLib declares them abstract, so
        /// every card there must override each one.
        /// </summary>
        protected virtual string GetTitle() => GetType().Name;
        protected virtual string GetDescription() => "";
        protected virtual CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected virtual CardThemeColor.CardThemeColorType GetTheme() => default;
        protected virtual CardInfoStat[] GetStats() => new CardInfoStat[0];
        protected virtual GameObject GetCardArt() => null;
        public virtual string GetModName() => "Modded";

        public virtual void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block) { }
        public virtual void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }
        public virtual void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }
        public virtual void OnReassignCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }
        public virtual void Callback() { }

        // Builds the card template (kept inactive, like a prefab asset), registers it, then calls callback.
        public static void BuildCard<T>(Action<CardInfo> callback = null) where T : CustomCard
        {
            CardManager.RegisterVanilla();
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(go);
            var info = go.AddComponent<CardInfo>();
            var stats = go.AddComponent<ApplyCardStats>();
            var gun = go.AddComponent<Gun>();
            var mods = go.AddComponent<CharacterStatModifiers>();
            var block = go.AddComponent<Block>();
            T card = go.AddComponent<T>();
            card.cardInfo = info;

            // Card face: the children the game's card prefab has and that card styling looks for.
            var canvas = Child(go.transform, "Canvas"); canvas.gameObject.AddComponent<Canvas>();
            // The card face is assembled from empty objects here, whereas UnboundLib clones the
            // game's own card base prefab, which already has these children.
            var front = Child(canvas, "Front");
            var nameText = Child(front, "Text_Name").gameObject.AddComponent<TextMeshProUGUI>();
            var descText = Child(front, "Text_Description").gameObject.AddComponent<TextMeshProUGUI>();
            var background = Child(front, "Background");
            var art = Child(background, "Art"); art.gameObject.AddComponent<Image>();
            Child(background, "UI_ParticleSystem");
            Child(front, "FRAME").gameObject.AddComponent<Image>();
            Child(front, "CardRarityColor").gameObject.AddComponent<Image>();
            canvas.gameObject.AddComponent<CardVisuals>();

            card.SetupCard(info, gun, stats, mods, block);
            info.cardName = card.GetTitle();
            info.cardDestription = card.GetDescription();
            info.rarity = card.GetRarity();
            info.colorTheme = card.GetTheme();
            info.cardStats = card.GetStats() ?? new CardInfoStat[0];
            info.cardArt = card.GetCardArt();
            go.name = "__" + card.GetModName() + "__" + info.cardName;
            nameText.text = info.cardName.ToUpper();
            descText.text = info.cardDestription;
            if (info.cardArt != null)
            {
                var shown = UnityEngine.Object.Instantiate(info.cardArt, art);
                shown.name = info.cardArt.name;
                shown.SetActive(true);
            }
            card.Callback();

            CardManager.Register(info, card.GetModName());
            callback?.Invoke(info);
        }

        private static Transform Child(Transform parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go.transform;
        }
    }
}
