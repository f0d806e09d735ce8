/*
 * Holds two independent pieces. VanillaBullets finds a loaded card by trimmed, case-insensitive
 * name and copies its gun's spawn entries into or out of another gun's objectsToSpawn, caching
 * only successful lookups. QuickRevive watches the owner's remaining respawn count, and when it
 * drops, an RPC on every client restores half health two frames later and attaches
 * QuickReviveWeak, a reversible effect that halves damage and projectile speed until a cleanup
 * reset destroys it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Looks up a vanilla card's bullet spawns by card name and adds them to or removes them from a gun.
    public static class VanillaBullets
    {
        static readonly Dictionary<string, ObjectsToSpawn[]> cache = new Dictionary<string, ObjectsToSpawn[]>();

        internal static ObjectsToSpawn[] Get(string cardName)
        {
            // Trimmed and lowercased, so names differing only in case or outer spaces share one
            // cache entry.
            string key = cardName.Trim().ToLower();
            ObjectsToSpawn[] got;
            if (cache.TryGetValue(key, out got) && got != null) return got;
            try
            {
                // Scans every loaded CardInfo, inactive ones included; the first card with a
                // matching name and a non-empty spawn array wins.
                foreach (CardInfo c in Resources.FindObjectsOfTypeAll<CardInfo>())
                {
                    if (c == null || c.cardName == null || c.cardName.Trim().ToLower() != key) continue;
                    Gun g = c.GetComponent<Gun>();
                    if (g == null || g.objectsToSpawn == null || g.objectsToSpawn.Length == 0) continue;
                    cache[key] = g.objectsToSpawn;
                    return g.objectsToSpawn;
                }
            }
            catch { }
            return null; // not cached: retried next call
        }

        internal static void Add(Gun gun, string cardName)
        {
            ObjectsToSpawn[] vanilla = Get(cardName);
            if (gun == null || vanilla == null) return;
            // The gun receives a new array, and the card's own array is left unmodified.
            List<ObjectsToSpawn> list = gun.objectsToSpawn != null ? gun.objectsToSpawn.ToList() : new List<ObjectsToSpawn>();
            list.AddRange(vanilla);
            // Calling Add twice appends the entries twice.
            gun.objectsToSpawn = list.ToArray();
        }

        internal static void Remove(Gun gun, string cardName)
        {
            ObjectsToSpawn[] vanilla = Get(cardName);
            if (gun == null || vanilla == null || gun.objectsToSpawn == null) return;
            List<ObjectsToSpawn> list = gun.objectsToSpawn.ToList();
            // List.Remove drops only the first matching reference for each entry, so one Remove
            // undoes one Add and leaves any other copies.
            foreach (ObjectsToSpawn o in vanilla) list.Remove(o);
            gun.objectsToSpawn = list.ToArray();
        }
    }

    // Quick revive: when a respawn is used, the player comes back at half health with
    // half damage and half projectile speed until the next reset.
    public class QuickRevive : StackingEffect
    {
        private Player player;
        /// <summary>
        /// -1 means no baseline yet, so the first frame only records the count.
        /// </summary>
        private int lastRespawns = -1; // a drop in remainingRespawns means a respawn was used

        private void Start() { player = GetComponentInParent<Player>(); }

        private void Update()
        {
            if (player == null || !ZenUtil.IsMine(player)) return;
            int cur = player.data.stats.remainingRespawns;
            // Detection runs on the owning client only; the RPC carries the revive to every
            // client.
            if (lastRespawns >= 0 && cur < lastRespawns) UnboundLib.Networking.NetworkingManager.RPC(typeof(QuickRevive), nameof(RPCA_Revived), player.playerID);
            lastRespawns = cur;
        }

        [UnboundLib.Networking.UnboundRPC]
        private static void RPCA_Revived(int id)
        {
            Player p = ZenUtil.GetPlayer(id);
            if (p == null) return;
            // wait two frames so the respawn's own health reset has happened first
            UnboundLib.ExtensionMethods.ExecuteAfterFrames(Plugin.Instance, 2, delegate ()
            {
                if (p == null) return;
                // At 100 max health the player returns with 50; the floor of 1 keeps health
                // positive.
                p.data.health = Mathf.Max(1f, p.data.maxHealth * 0.5f);
                // Checked first so repeated revives before a reset don't stack the penalty.
                if (p.GetComponent<QuickReviveWeak>() == null) p.gameObject.AddComponent<QuickReviveWeak>();
                ZenFx.Burst(p.transform.position, new Color(0.35f, 0.7f, 1f, 0.7f), 0.5f, 3f, 0.4f);
            });
        }
    }

    public class QuickReviveWeak : ModdingUtils.MonoBehaviours.ReversibleEffect
    {
        public override void OnStart()
        {
            // Multipliers of 0.5 halve the gun's damage and projectile speed for as long as the
            // effect lives.
            gunStatModifier.damage_mult = 0.5f;
            gunStatModifier.projectileSpeed_mult = 0.5f;
            // A cleanup reset destroys the component, and the unsubscribe in OnOnDestroy keeps the
            // static event from holding it afterward.
            ZenCleanup.OnReset += Done;
        }
        public override void OnOnDestroy() { ZenCleanup.OnReset -= Done; }
        private void Done() { if (this != null) Destroy(this); }
    }
}
