using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using HarmonyLib;
using ModdingUtils.Utils;
using UnboundLib;
using UnboundLib.GameModes;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Cards
{
    /// <summary>
    /// Tracks which summon cards exist and keeps them out of the normal card picks.
    /// </summary>
    public static class SummonList
    {
        /// <summary>
        /// Membership is checked by cardName, not by reference, in both IsPet and Hand. A different
        /// CardInfo with a registered summon's name still counts.
        /// </summary>
        private static readonly List<CardInfo> pets = new List<CardInfo>();
        /// <summary>A card is a pet if it is tagged, or its source is, or it is one of our summons.</summary>
        internal static bool IsPet(CardInfo c)
        {
            if (c == null) return false;
            if (c.GetComponent<PetMarker>() != null) return true;
            if (c.sourceCard != null && c.sourceCard.GetComponent<PetMarker>() != null) return true;
            // Name match catches cards carrying neither marker, such as copies whose sourceCard is
            // unset.
            for (int i = 0; i < pets.Count; i++) { if (pets[i] != null && pets[i].cardName == c.cardName) return true; }
            return false;
        }

        /// <summary>
        /// Set once the filter is installed, so later game starts don't add a second copy.
        /// </summary>
        private static bool validator;
        internal static void Register()
        {
            // The hook runs on every game start. If Cards.instance is still null, a later start
            // retries.
            GameModeManager.AddHook(GameModeHooks.HookGameStart, (IGameModeHandler gm) => AddValidator());
        }
        private static IEnumerator AddValidator()
        {
            if (!validator && ModdingUtils.Utils.Cards.instance != null)
            {
                validator = true;
                // Rejects summons in every card offer, for every player.
                ModdingUtils.Utils.Cards.instance.AddCardValidationFunction((Player player, CardInfo card) => !IsPet(card));
            }
            yield break;
        }

        internal static void Add(CardInfo c)
        {
            // Tagging lets IsPet accept the card or its copies without the name scan.
            if (c != null && c.GetComponent<PetMarker>() == null) c.gameObject.AddComponent<PetMarker>();
            if (c == null) return;
            pets.Add(c);
            // A failure here is only logged. The card stays in pets and still counts as a pet.
            try { ModdingUtils.Utils.Cards.instance.AddHiddenCard(c); } catch (Exception ex) { Debug.LogWarning(("[EvtaLix] hiding pet card failed: " + ex.Message)); }
        }

        /// <summary>
        /// All summon cards not already in your hand, shuffled. Falls back to all
        /// summons, shuffled, when you already have every one of them.
        /// </summary>
        internal static List<CardInfo> Hand(Player p)
        {
            System.Random rng = new System.Random();
            HashSet<string> have = new HashSet<string>(p.data.currentCards != null
                ? p.data.currentCards.Where(c => c != null).Select(c => c.cardName)
                : Enumerable.Empty<string>());
            List<CardInfo> fresh = pets.Where(c => c != null && !have.Contains(c.cardName)).OrderBy(_ => rng.Next()).ToList();
            // Empty when nothing is registered.
            if (fresh.Count > 0) return fresh;
            return pets.OrderBy(_ => rng.Next()).ToList();
        }
    }
}
