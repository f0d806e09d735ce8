using System;
using System.Collections.Generic;
using System.Linq;

namespace EvtaLix.Effects
{
    // ---------------- hand gating ----------------

    public static class SpellList
    {
        /// <summary>Card names of the spells that can be offered.</summary>
        internal static readonly string[] Names =
        {
            "Expelliarmus", "Stupefy", "Depulso", "Confundo", "Incendio",
            "Sectumsempra", "Avada Kedavra", "Protego", "Wingardium Leviosa",
            "Rictusempra", "Expecto Patronum", "Imperio", "Crucio", "Oppugno",
            "Petrificus Totalus",
        };

        /// <summary>The spells this player may take, in random order, preferring those not
        /// already in his deck.</summary>
        internal static List<CardInfo> Hand(Player p)
        {
            var rng = new System.Random();
            // A null card list counts as owning nothing, and null cards are skipped.
            var have = new HashSet<string>(p.data.currentCards != null
                ? p.data.currentCards.Where(c => c != null).Select(c => c.cardName)
                : Enumerable.Empty<string>());
            // Names without a prefab and cards not allowed for this player are dropped.
            var hand = Names.Select(ForcedHand.Prefab).Where(c => c != null && ForcedHand.Allowed(p, c)).ToList();
            var fresh = hand.Where(c => !have.Contains(c.cardName)).ToList();
            // If every allowed spell is already owned, the full allowed list is offered. If none
            // are allowed, the hand is empty. Sorting by random keys shuffles it.
            return (fresh.Count > 0 ? fresh : hand).OrderBy(_ => rng.Next()).ToList();
        }
    }
}
