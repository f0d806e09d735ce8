using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using EvtaLix.Cards;
using EvtaLix.Utils;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Mirror Match: builds a hand out of the cards held by the players on
    /// other teams.
    /// </summary>
    public static class MirrorMatch
    {
        // The distinct, allowed cards of every player not on p's team, in a
        // random order.
        internal static List<CardInfo> Hand(Player p)
        {
            // A new generator per call gives each hand its own order.
            System.Random rng = new System.Random();
            // Teammates and p are left out; of duplicate names the first player's copy is kept,
            // and its prefab is used when one is found.
            return PlayerManager.instance.players
                .Where(x => x != null && x.teamID != p.teamID && x.data.currentCards != null)
                .SelectMany(x => x.data.currentCards)
                .Where(c => c != null && !LotteryDraw.Special(c) && !CardShark.IsCardShark(c))
                // Copies of a card from several players show once.
                .GroupBy(c => c.cardName).Select(g => g.First())
                .Select(c => (ForcedHand.Prefab(c.cardName) ?? c))
                .Where(c => ForcedHand.Allowed(p, c))
                .OrderBy(_ => rng.Next()).ToList();
        }
    }
}
