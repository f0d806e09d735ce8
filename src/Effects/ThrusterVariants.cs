/*
 * Builds and caches, for each ThrustMode, a copy of vanilla's "thruster" spawn array. Entries
 * whose effect contains a Thruster get a cloned prefab whose Thrusters carry a ThrustDirection set
 * to that mode. Add appends the cached entries to a gun's objectsToSpawn, and Remove takes the
 * same cached instances back out. The pairing relies on Get returning identical objects for a mode
 * after the first build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
namespace EvtaLix.Effects
{
    // Per-mode copies of vanilla's thruster spawns: each ObjectsToSpawn is a MemberwiseClone of
    // vanilla's, with a thruster effect swapped for an own prefab copy whose Thrusters carry the mode.
    internal static class ThrusterVariants
    {
        /// <summary>
        /// A failed build returns null without caching anything, so the next call tries again.
        /// </summary>
        private static readonly Dictionary<ThrustMode, ObjectsToSpawn[]> cache
            = new Dictionary<ThrustMode, ObjectsToSpawn[]>();
        private static GameObject holder;

        internal static ObjectsToSpawn[] Get(ThrustMode mode)
        {
            if (cache.TryGetValue(mode, out var hit) && hit != null) { return hit; }
            var src = VanillaBullets.Get("thruster");
            if (src == null) { return null; }
            try
            {
                // Clones made under an inactive parent stay inactive in the hierarchy, so they act
                // only as prefabs. The holder also survives scene loads.
                if (holder == null) { holder = new GameObject("Zen_ThrusterPrefabs"); holder.SetActive(false); UnityEngine.Object.DontDestroyOnLoad(holder); }
                var list = new List<ObjectsToSpawn>();
                // MemberwiseClone gives a shallow copy, so every field except the swapped effect
                // still shares its references with vanilla's entry.
                var clone = typeof(object).GetMethod("MemberwiseClone",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                foreach (var o in src)
                {
                    if (o == null) { continue; }
                    var copy = (ObjectsToSpawn)clone.Invoke(o, null);
                    // Inactive children are searched too. Entries without a Thruster are kept as
                    // plain copies with vanilla's effect.
                    if (o.effect != null && o.effect.GetComponentsInChildren<Thruster>(true).Length > 0)
                    {
                        var pfb = UnityEngine.Object.Instantiate(o.effect, holder.transform);
                        pfb.name = o.effect.name + "_Zen" + mode.ToString();
                        foreach (var t in pfb.GetComponentsInChildren<Thruster>(true))
                        { t.gameObject.AddComponent<ThrustDirection>().mode = mode; }
                        copy.effect = pfb;
                    }
                    list.Add(copy);
                }
                cache[mode] = list.ToArray();
                return cache[mode];
            }
            catch (Exception e) { Debug.LogError(string.Format("[{0}] Thruster copy failed: {1}", "EvtaLix", e)); return null; }
        }

        internal static void Add(Gun gun, ThrustMode mode)
        {
            var a = Get(mode);
            // Get runs before the gun check, so the cache is built even for a null gun.
            if (gun == null || a == null) { return; }
            var l = gun.objectsToSpawn != null ? gun.objectsToSpawn.ToList() : new List<ObjectsToSpawn>();
            l.AddRange(a);
            gun.objectsToSpawn = l.ToArray();
        }
        internal static void Remove(Gun gun, ThrustMode mode)
        {
            var a = Get(mode);
            if (gun == null || a == null || gun.objectsToSpawn == null) { return; }
            var l = gun.objectsToSpawn.ToList();
            // List.Remove drops only one occurrence per entry, so a mode added twice needs two
            // Remove calls to clear it.
            foreach (var o in a) { l.Remove(o); }
            gun.objectsToSpawn = l.ToArray();
        }
    }
}
