using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.GameModes;

namespace EvtaLix.Core
{
    // One place for movement penalties so several of our cards multiply instead of
    // overwriting each other. Entries are kept per player and key.
    public static class MoveSpeed
    {
        private static readonly Dictionary<int, Dictionary<string, float>> mults =
            new Dictionary<int, Dictionary<string, float>>();

        /// <summary>
        /// Setting an existing key replaces its value instead of multiplying it in again.
        /// </summary>
        public static void Set(Player p, string key, float mult)
        {
            if (p == null) return;
            if (!mults.TryGetValue(p.playerID, out var d)) mults[p.playerID] = d = new Dictionary<string, float>();
            d[key] = mult;
        }

        public static void Remove(Player p, string key)
        {
            if (p == null || !mults.TryGetValue(p.playerID, out var d)) return;
            d.Remove(key);
            // Empty players are dropped so Any turns false once every penalty is removed.
            if (d.Count == 0) mults.Remove(p.playerID);
        }

        public static bool Any => mults.Count > 0;

        /// <summary>
        /// Returns the product of all entries, for example 0.5 and 0.8 give 0.4, and 1 when the
        /// player has none.
        /// </summary>
        public static float Factor(int playerId)
        {
            if (!mults.TryGetValue(playerId, out var d)) return 1f;
            float f = 1f;
            foreach (float v in d.Values) f *= v;
            return f;
        }
    }
}
