using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EvtaLix.Effects
{
    // The vanilla "poison banana" is a weapon handler spawned via the gun's objectsToSpawn
    // array. Its handler is generated at runtime (not a prefab we can look up), so we copy
    // the array off the vanilla Poison card once and reuse it.
    public static class VanillaPoison
    {
        private static ObjectsToSpawn[] cached;

        internal static ObjectsToSpawn[] Get()
        {
            // A failed lookup leaves this null, so each later call searches again.
            if (cached != null) return cached;
            try
            {
                CardInfo[] all = Resources.FindObjectsOfTypeAll<CardInfo>();
                foreach (CardInfo c in all)
                {
                    if (c == null || c.cardName == null) continue;
                    // Matches the card name regardless of case and surrounding spaces.
                    if (c.cardName.Trim().ToLower() != "poison") continue;
                    Gun g = c.GetComponent<Gun>();
                    if (g != null && g.objectsToSpawn != null && g.objectsToSpawn.Length > 0)
                    { cached = g.objectsToSpawn; break; }
                }
            }
            catch (Exception) { }
            return cached;
        }

        // Give a gun the poison weapon.
        internal static void Add(Gun gun)
        {
            ObjectsToSpawn[] pz = Get();
            if (gun == null || pz == null) return;
            List<ObjectsToSpawn> list = gun.objectsToSpawn != null
                ? gun.objectsToSpawn.ToList() : new List<ObjectsToSpawn>();
            // Calling Add twice appends the entries twice.
            list.AddRange(pz);
            gun.objectsToSpawn = list.ToArray();
        }

        // Undo the above — the poison handler belongs to the gun, not to whoever
        // constructed it, so detach it when the card leaves.
        internal static void Remove(Gun gun)
        {
            ObjectsToSpawn[] pz = Get();
            if (gun == null || pz == null || gun.objectsToSpawn == null) return;
            List<ObjectsToSpawn> list = gun.objectsToSpawn.ToList();
            // List.Remove drops only the first match of each entry, so each Remove undoes exactly
            // one Add.
            foreach (ObjectsToSpawn o in pz) list.Remove(o);
            gun.objectsToSpawn = list.ToArray();
        }
    }
}
