using System;
using System.Reflection;
using UnityEngine;
using UnboundLib;
using UnboundLib.Cards;
using ModdingUtils.Extensions;
using EvtaLix.Cards;

namespace EvtaLix.Core
{
    /// <summary>
    /// Base for the mod's cards. It supplies art lookup, frame styling and the re-add flag.
    /// </summary>
    public abstract class ZenCard : CustomCard
    {
        // Set when OnReassignCard fires, so OnAddCard can tell a re-add from a
        // fresh grab and skip re-granting rounds-based charges.
        private bool reAddPending;

        /// <summary>
        /// Every "Card" in the type name is removed. For example, FireballCard gives
        /// "Card_Fireball.png".
        /// </summary>
        protected virtual string ArtName => "Card_" + GetType().Name.Replace("Card", "") + ".png";

        protected override GameObject GetCardArt()
        {
            return CardArt.Load(ArtName);
        }

        public override void Callback()
        {
            // A styling failure is only logged, so the card still finishes setting up.
            try
            {
                CardInfo info = GetComponent<CardInfo>();
                if (info != null)
                    LegendaryFrame.AddTo(gameObject, GetType().Name, IsPremium(info));
            }
            catch (Exception ex)
            {
                Debug.LogWarning("[EvtaLix] card style failed: " + ex.Message);
            }
        }

        // True only for RarityLib's Legendary rarity, when that rarity exists.
        internal static bool IsLegendary(CardInfo.Rarity rarity)
        {
            // -12345 is a sentinel for "no such rarity". Without RarityLib, ExtraRarity returns it
            // and nothing counts as Legendary.
            CardInfo.Rarity legendary = ExtraRarity("Legendary", unchecked((CardInfo.Rarity)(-12345)));
            return legendary != unchecked((CardInfo.Rarity)(-12345)) && rarity == legendary;
        }

        // Gold frame: anything above Uncommon, minus the flavour cards (Sorting
        // Hat, Elder Wand, Summons), the spells and the pets.
        private bool IsPremium(CardInfo info)
        {
            if (info.rarity == CardInfo.Rarity.Common || info.rarity == CardInfo.Rarity.Uncommon) return false;
            if (GetType().Name == "SortingHatCard" || GetType().Name == "ElderWandCard" || GetType().Name == "SummonsCard") return false;
            if (System.Array.IndexOf(EvtaLix.Effects.SpellList.Names, info.cardName) >= 0) return false;
            // Walks the whole base chain, so pets that derive from PetCard<> indirectly are still
            // excluded.
            for (Type t = GetType(); t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(PetCard<>)) return false;
            return true;
        }

        public override string GetModName() { return "Zen"; }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }

        public override void OnReassignCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Only sets the flag. The next OnAddCard reads and clears it through IsReAdd.
            reAddPending = true;
        }

        // Returns true if OnReassignCard fired since the last call, meaning this
        // OnAddCard call is a re-add; clears the flag.
        protected bool IsReAdd()
        {
            // Reading consumes the flag, so a second call in the same add returns false.
            bool v = reAddPending;
            reAddPending = false;
            return v;
        }

        // Lets the card be reassigned when a player's cards are refreshed.
        protected static void AllowReAdd(CardInfo cardInfo)
        {
            try
            {
                // Any failure is swallowed and the card simply stays non-reassignable.
                cardInfo.GetAdditionalData().canBeReassigned = true;
            }
            catch { }
        }

        // Resolves a RarityLib rarity by name at runtime, no hard reference needed.
        protected static CardInfo.Rarity ExtraRarity(string name, CardInfo.Rarity fallback)
        {
            try
            {
                Type t = Type.GetType("RarityLib.Utils.RarityUtils, RarityLib");
                MethodInfo m = t?.GetMethod("GetRarity", new Type[] { typeof(string) });
                // Looked up by name at runtime, so RarityLib isn't needed to load. A missing type
                // or method, or a throw, yields the fallback.
                if (m != null) return (CardInfo.Rarity)m.Invoke(null, new object[] { name });
            }
            catch { }
            return fallback;
        }

        protected static CardInfoStat Stat(bool positive, string stat, string amount)
        {
            return new CardInfoStat { positive = positive, stat = stat, amount = amount, simepleAmount = CardInfoStat.SimpleAmount.notAssigned };
        }
    }
}
