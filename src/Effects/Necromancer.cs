/*
 * Lets a player raise a dead teammate once per round by blocking near where that teammate died.
 * NecroGraves keeps a static map from player ID to the ground point under each death, filled from
 * DeathWatch.OnDied and emptied on ZenCleanup.OnReset. On block, OnBlockOwner scans that map for a
 * dead teammate in reach and sends RPCA_Raise. The handler marks the reviver's cards spent,
 * revives the teammate and deletes the grave. The used flag is cleared on ZenCleanup.OnRoundReset.
 * NecroGraves.Update shows a pulsing tombstone on each grave while any other living teammate can
 * still raise.
 */
using System.Collections.Generic;
using System.Linq;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

// Bring the Dead: step onto an ally's graveyard after a death and press your block to raise them at half health - once per round.

namespace EvtaLix.Effects
{
    /// <summary>
    /// A block-triggered ability; OnBlockOwner returns true only when it has sent a raise request.
    /// </summary>
    public class Necromancer : BlockAbility
    {
        /// <summary>
        /// World units added to the blocker's hit radius to give the largest allowed distance from
        /// a grave point.
        /// </summary>
        public const float Reach = 1.6f;
        /// <summary>
        /// Health fraction passed to ZenUtil.ReviveAt for the raised player.
        /// </summary>
        public const float ReviveHealth = 0.5f;
        /// <summary>
        /// Set only by RPCA_Raise and cleared only by ResetUse; while true, OnBlockOwner does
        /// nothing and CanRaise reports false.
        /// </summary>
        internal bool used;
        internal static readonly Color Purple = new Color(0.65f, 0.4f, 1f, 1f);
        /// <summary>
        /// No base cooldown: the once-per-round limit comes from the used flag instead.
        /// </summary>
        protected override float BaseCooldown { get { return 0f; } }

        protected override void Start()
        {
            base.Start();
            // The static round-reset event re-arms this card at the start of each round.
            ZenCleanup.OnRoundReset += ResetUse;
        }

        protected override void OnDestroy()
        {
            // Unsubscribing keeps the static event from holding and calling this destroyed
            // component.
            ZenCleanup.OnRoundReset -= ResetUse;
            base.OnDestroy();
        }

        private void ResetUse() { used = false; }

        protected override bool OnBlockOwner()
        {
            if (used) return false;
            Vector2 here = player.transform.position;
            // Only the first qualifying grave is raised, and Dictionary enumeration order is not
            // defined, so with several graves in reach the chosen one is not predictable.
            foreach (var kv in NecroGraves.DeathSpots)
            {
                Player dead = ZenUtil.GetPlayer(kv.Key);
                // Skips players who are missing, already alive, on another team, or the blocker.
                if (dead == null || !dead.data.dead || dead.teamID != player.teamID || dead == player) continue;
                // Example: with a hit radius of 0.5 the blocker must stand within 2.1 units of the
                // grave point.
                if (Vector2.Distance(here, kv.Value) > Reach + ZenUtil.HitRadius(player)) continue;
                // Graves are stored at ground level, so the revive point is one unit above the
                // ground.
                Vector2 p = kv.Value + Vector2.up * 1.0f;
                // The target point travels as two floats so each receiver revives at the same
                // spot; used is set in the handler rather than here.
                NetworkingManager.RPC(typeof(Necromancer), "RPCA_Raise", player.playerID, dead.playerID, p.x, p.y);
                return true;
            }
            return false;
        }

        [UnboundRPC]
        private static void RPCA_Raise(int necroId, int deadId, float x, float y)
        {
            // Both players are looked up again by ID because the handler gets only IDs.
            Player necro = ZenUtil.GetPlayer(necroId);
            Player dead = ZenUtil.GetPlayer(deadId);
            if (necro != null)
            {
                // Every Necromancer component is marked spent, so CanRaise, which checks only the
                // first, agrees with all of them.
                Necromancer[] ns = necro.GetComponentsInChildren<Necromancer>(true);
                foreach (Necromancer n in ns) n.used = true;
            }
            if (dead == null) return;     // the card stays spent - tough luck if they've already left
            Vector2 pos = new Vector2(x, y);
            ZenUtil.ReviveAt(dead, pos, ReviveHealth);
            // Removing the grave stops a second raise of the same death, and the tombstone's show
            // test fails on the next Update.
            NecroGraves.DeathSpots.Remove(deadId);
            ZenFx.Burst(pos, new Color(Purple.r, Purple.g, Purple.b, 0.8f), 0.4f, 4.5f, 0.4f);
            ZenFx.Puff(pos, Purple, 16, 8f, 0.25f, 0.8f);
            ZenFx.Puff(pos, new Color(0.3f, 0.25f, 0.2f), 10, 6f, 0.25f, 0.5f);
        }

        /// <summary>
        /// Used by NecroGraves.Update to decide whether a grave's tombstone should appear for
        /// player p's team.
        /// </summary>
        internal static bool CanRaise(Player p)
        {
            if (p == null || !ZenUtil.IsActive(p)) return false;
            Necromancer[] ns = p.GetComponentsInChildren<Necromancer>(true);
            return ns.Length > 0 && !ns[0].used;
        }
    }

    // The graveyard: who died, where - and a ghostly tombstone over the spot while a teammate can raise them.
    public class NecroGraves : MonoBehaviour, IZenPersistent
    {
        /// <summary>
        /// Player ID to the ground point under that player's latest death; a new death overwrites
        /// the earlier entry.
        /// </summary>
        internal static readonly Dictionary<int, Vector2> DeathSpots = new Dictionary<int, Vector2>();
        private static NecroGraves instance;
        private readonly Dictionary<int, SpriteRenderer> stones = new Dictionary<int, SpriteRenderer>();

        public static void Ensure()
        {
            // Keeps one graveyard object, so the two static event handlers below are added only
            // once.
            if (instance != null) return;
            var go = new GameObject("Zen_NecroGraves");
            go.transform.SetParent(ZenSprites.Root, false);
            instance = go.AddComponent<NecroGraves>();
            // GroundBelow moves the death position down to ground level before it is stored.
            DeathWatch.OnDied += delegate(Player victim, Vector2 where, Player killer) { DeathSpots[victim.playerID] = ZenUtil.GroundBelow(where, 10f); };
            // Graves clear on OnReset, a different event from the OnRoundReset that re-arms
            // Necromancer.
            ZenCleanup.OnReset += delegate { DeathSpots.Clear(); };
        }

        private void Update()
        {
            if (PlayerManager.instance == null) return;
            foreach (Player p in PlayerManager.instance.players)
            {
                if (p == null) continue;
                // A tombstone shows only while the player is dead, still has a grave, and some
                // other living teammate holds an unspent Necromancer.
                bool show = p.data.dead && DeathSpots.ContainsKey(p.playerID) && PlayerManager.instance.players.Any(
                    m => m != null && m != p && m.teamID == p.teamID && Necromancer.CanRaise(m));
                SpriteRenderer r;
                // r stays null when this player has no tombstone yet.
                stones.TryGetValue(p.playerID, out r);
                if (show)
                {
                    if (r == null)
                    {
                        // Created once per grave, 0.55 units above the stored ground point.
                        r = ZenSprites.MakeSprite("Zen_NecroStone",
                            ZenSprites.Load("Spr_Tombstone.png", 1.2f), DeathSpots[p.playerID] + Vector2.up * 0.55f,
                            Necromancer.Purple, 12);
                        stones[p.playerID] = r;
                    }
                    // pulse swings between 0.5 and 1.0 about 0.64 times a second, because sin(4t)
                    // has a period of roughly 1.57 s.
                    float pulse = 0.75f + Mathf.Sin(Time.time * 4f) * 0.25f;
                    // Red runs from 0.525 to 0.85, green from 0.4 to 0.6 and blue stays at 1, so
                    // the stone glows between a dim and a pale purple.
                    r.color = new Color(Necromancer.Purple.r * pulse + 0.2f, Necromancer.Purple.g * pulse + 0.2f, 1f, 1f);
                }
                else if (r != null)
                {
                    // Dropping the entry too lets a fresh stone be made if the grave shows again
                    // later.
                    Destroy(r.gameObject);
                    stones.Remove(p.playerID);
                }
            }
        }
    }
}
