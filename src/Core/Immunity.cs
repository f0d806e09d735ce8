/*
 * Components register against a player, and that player counts as immune while any live registered
 * component names them. Blocks wraps that check. On a hit it calls Deflect, which does nothing
 * here, and returns true.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace EvtaLix.Core
{
    // Tracks which components currently make their owning player immune.

    public static class Immunity
    {
        static readonly List<Component> holders = new List<Component>();
        static readonly Dictionary<Component, Player> owners = new Dictionary<Component, Player>();

        /// <summary>
        /// Counts registered entries, including destroyed holders that have not yet been pruned.
        /// </summary>
        public static bool Any => holders.Count > 0;

        internal static void Register(Component holder, Player owner)
        {
            // A holder can be registered only once. A second call with another owner is ignored,
            // and the first owner stays.
            if (holder == null || owner == null || owners.ContainsKey(holder)) return;
            holders.Add(holder);
            owners[holder] = owner;
        }

        internal static void Unregister(Component holder)
        {
            // A null holder cannot identify an entry, so instead the call sweeps out every
            // destroyed holder.
            if (holder == null) { Prune(); return; }
            holders.Remove(holder);
            owners.Remove(holder);
        }

        public static bool Immune(this Player p)
        {
            if (p == null || holders.Count == 0) return false;
            for (int i = 0; i < holders.Count; i++)
            {
                var h = holders[i];
                // Destroyed holders are skipped rather than removed here, so they stay listed
                // until Prune runs.
                if (h == null) continue;
                if (owners.TryGetValue(h, out var owner) && owner == p) return true;
            }
            return false;
        }

        static void Prune()
        {
            for (int i = holders.Count - 1; i >= 0; i--)
            {
                if (holders[i] == null) { owners.Remove(holders[i]); holders.RemoveAt(i); }
            }
        }

        public static void Deflect(Player p) { }

        // Returns true if this damage event should be cancelled.
        public static bool Blocks(this Player p)
        {
            if (!Immune(p)) return false;
            Deflect(p);
            return true;
        }
    }
}
