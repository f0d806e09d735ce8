/*
 * Implements a mark-and-recall effect that spans clients. Enemy hits reported through OwnerHit
 * mark one victim, and a block while that mark is live arms the shooter. The next round fired
 * while armed calls Land when it is destroyed, and that teleports the victim near where the round
 * stopped. The armed and markedId state lives only on the owner's client. Each change is sent out
 * through RPCA_Mark or RPCA_Catch, which drive the static CatchMarker registry of ring sprites on
 * each client. ZenCleanup.OnReset clears the effect and the markers.
 */
using System;
using System.Collections.Generic;
using ModdingUtils.Extensions;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // State on the shooter: armed after blocking while tracking a mark; mark = one red
    // ring over the victim; landing = teleport the mark to just before where the round stopped.
    public class CatchEmAll : StackingEffect
    {
        /// <summary>
        /// Shared by the marker ring, every burst here and the catcher round's ring in CatchRound,
        /// so all of them read as one effect.
        /// </summary>
        internal static readonly Color MarkColor = new Color(0.75f, 0.2f, 0.25f, 1f);

        private Player player;
        private Block block;
        /// <summary>
        /// Set by OnBlock and cleared by CatchRound.OnBulletStart when a round consumes it, so one
        /// block arms at most one catcher round.
        /// </summary>
        internal bool armed;
        /// <summary>
        /// Holds the victim's playerID, or -1 for no mark; OnBlock ignores blocks while it is
        /// negative, and Land resets it after a catch.
        /// </summary>
        internal int markedId = -1;

        private void Start()
        {
            // With no Player above this object, the whole GameObject is destroyed. OnDestroy and
            // Clear then run with block and player still null.
            player = GetComponentInParent<Player>();
            if (player == null)
            {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }
            block = player.data.block;
            // Both subscriptions are undone in OnDestroy, so the handlers stop once this component
            // is gone.
            block.BlockAction += OnBlock;
            ZenCleanup.OnReset += Clear;
        }

        private void OnDestroy()
        {
            if (block != null)
            {
                block.BlockAction -= OnBlock;
            }
            ZenCleanup.OnReset -= Clear;
            // Removes this owner's ring on the local client so it cannot outlive the effect.
            Clear();
        }

        private void Clear()
        {
            armed = false;
            markedId = -1;
            // Acts only on this client; nothing is sent over the network. With no player the key
            // is -1, and RemoveFor finds no entry unless a ring was registered under -1.
            CatchMarker.RemoveFor(player != null ? player.playerID : -1);
        }

        private void OnBlock(BlockTrigger.BlockTriggerType trigger)
        {
            // Only the owner's client may arm, and only once an enemy has been marked.
            if (player == null || !ZenUtil.IsMine(player) || markedId < 0)
            {
                return;
            }
            var vic = ZenUtil.GetPlayer(markedId);
            // A mark on a player who is gone or inactive does not arm, so a dead mark cannot waste
            // a catcher round.
            if (vic == null || !ZenUtil.IsActive(vic))
            {
                return;
            }
            // The burst plays only on the change from unarmed to armed; blocking again while armed
            // is silent.
            if (!armed)
            {
                ZenFx.Burst(player.transform.position, MarkColor, 0.3f, 2.4f, 0.25f);
            }
            armed = true;
        }

        // Our round hit an enemy: set/keep the mark.
        internal void OwnerHit(Player victim)
        {
            // Hitting the already marked victim again sends no RPC, so the ring is not rebuilt on
            // every hit.
            if (victim.playerID == markedId)
            {
                return;
            }
            markedId = victim.playerID;
            // Sent for every new victim; RPCA_Mark's CatchMarker.Put replaces this owner's
            // previous ring rather than adding a second one.
            NetworkingManager.RPC(typeof(CatchEmAll), nameof(RPCA_Mark), player.playerID, victim.playerID);
        }

        internal void Land(Vector2 at, Vector2 dir)
        {
            var m = ZenUtil.GetPlayer(markedId);
            // If either player is missing or inactive, the mark is kept and nothing happens; armed
            // was already consumed by the round.
            if (m == null || !ZenUtil.IsActive(m) || !ZenUtil.IsActive(player))
            {
                return;
            }
            // The spot is computed from physics on the owner's client alone and sent as plain
            // coordinates, so every client teleports to the same point.
            var spot = SafeSpot(at, dir);
            // Cleared before the RPC, so a further catch needs a fresh hit.
            markedId = -1;
            NetworkingManager.RPC(typeof(CatchEmAll), nameof(RPCA_Catch), player.playerID, m.playerID, spot.x, spot.y);
        }

        // Just short of where the round stopped, backed out of ground, kept on screen.
        private static Vector2 SafeSpot(Vector2 at, Vector2 dir)
        {
            // A near-zero direction falls back to down, which places the first guess 1.2 units
            // above the stop point.
            if (dir.sqrMagnitude < 0.01f)
            {
                dir = Vector2.down;
            }
            // Example: a stop at (10, 0) with heading (1, 0) gives a first guess of (8.8, 0).
            Vector2 p = at - dir.normalized * 1.2f;
            // Steps back at most eight times while a 0.7-radius circle overlaps ground. Each step
            // moves 0.6 against the heading and 0.2 up, so from (8.8, 0) the eighth step reaches
            // (4.0, 1.6). If ground still overlaps after eight steps, the last position is used
            // anyway.
            for (int i = 0; i < 8 && Physics2D.OverlapCircle(p, 0.7f, ZenUtil.GroundMask) != null; i++)
            {
                p += -dir.normalized * 0.6f + Vector2.up * 0.2f;
            }
            // When ScreenBounds reports no bounds, the point is returned unclamped; otherwise it
            // is kept 2 units inside each edge.
            if (ZenUtil.ScreenBounds(out Vector2 lo, out Vector2 hi))
            {
                p.x = Mathf.Clamp(p.x, lo.x + 2f, hi.x - 2f);
                p.y = Mathf.Clamp(p.y, lo.y + 2f, hi.y - 2f);
            }
            return p;
        }

        [UnboundRPC]
        private static void RPCA_Mark(int ownerId, int victimId)
        {
            // Runs on each client; a client that cannot resolve the victim shows no ring for this
            // mark.
            var vic = ZenUtil.GetPlayer(victimId);
            if (vic == null)
            {
                return;
            }
            CatchMarker.Put(ownerId, vic);
            ZenFx.Burst(vic.transform.position, MarkColor, 0.3f, 2f, 0.25f);
        }

        [UnboundRPC]
        private static void RPCA_Catch(int ownerId, int victimId, float x, float y)
        {
            var vic = ZenUtil.GetPlayer(victimId);
            // The owner's ring is removed before the null check, so it disappears even when the
            // victim cannot be resolved here.
            CatchMarker.RemoveFor(ownerId);
            if (vic == null)
            {
                return;
            }
            var from = (Vector2)vic.transform.position;
            var to = new Vector2(x, y);
            ZenFx.Burst(from, MarkColor, 0.6f, 0.1f, 0.25f);
            ZenFx.Puff(from, new Color(0.9f, 0.9f, 0.9f, 0.8f), 8, 4f, 0.15f, 0.4f);
            // Every client moves the victim to the same sent coordinates. The bursts and puffs
            // before and after mark the departure and the arrival points.
            ZenUtil.Teleport(vic, to);
            ZenFx.Burst(to, MarkColor, 0.2f, 3f, 0.3f);
            ZenFx.Puff(to, new Color(0.9f, 0.9f, 0.9f, 0.8f), 10, 5f, 0.15f, 0.5f);
            ZenAudio.Play("Sfx_Pop.wav", 0.4f, 0.8f);
        }
    }

    // The mark: a sprite ring bobbing over the victim on every client.
    public class CatchMarker : MonoBehaviour
    {
        /// <summary>
        /// One ring per owner, shared by every instance of this class. Two owners marking the same
        /// victim get two separate rings.
        /// </summary>
        private static readonly Dictionary<int, CatchMarker> byOwner = new Dictionary<int, CatchMarker>();

        private Player victim;
        private SpriteRenderer sr;
        private int ownerId;

        internal static void Put(int ownerId, Player v)
        {
            // Clearing first keeps the one-ring-per-owner rule when the mark moves to a new
            // victim.
            RemoveFor(ownerId);
            var r = ZenSprites.MakeSprite("Zen_CatchMark", ZenSprites.Load("Spr_Target.png", 0.9f),
                v.transform.position, CatchEmAll.MarkColor, 18);
            var m = r.gameObject.AddComponent<CatchMarker>();
            m.victim = v;
            m.sr = r;
            m.ownerId = ownerId;
            byOwner[ownerId] = m;
        }

        internal static void RemoveFor(int ownerId)
        {
            // The m != null test uses Unity's destroyed-object check, so an already destroyed ring
            // is skipped. Its entry is removed either way.
            if (byOwner.TryGetValue(ownerId, out CatchMarker m) && m != null)
            {
                UnityEngine.Object.Destroy(m.gameObject);
            }
            byOwner.Remove(ownerId);
        }

        private void Start()
        {
            ZenCleanup.OnReset += Kill;
        }

        private void OnDestroy()
        {
            ZenCleanup.OnReset -= Kill;
            // The entry is dropped only if it still points here. Destroy is deferred to the end of
            // the frame, so a replaced ring's OnDestroy runs after Put has registered its
            // successor and must not evict it.
            if (byOwner.TryGetValue(ownerId, out CatchMarker m) && m == this)
            {
                byOwner.Remove(ownerId);
            }
        }

        private void Kill()
        {
            // Unity's null check skips an object that is already destroyed.
            if (this != null)
            {
                UnityEngine.Object.Destroy(gameObject);
            }
        }

        private void LateUpdate()
        {
            // The ring cleans itself up once the victim leaves or goes inactive, and OnDestroy
            // then clears its registry entry.
            if (victim == null || !ZenUtil.IsActive(victim))
            {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }
            // Float just overhead whatever their size.
            float h = 1.9f * Mathf.Max(0.7f, victim.transform.localScale.x);
            // At x-scale 1 the ring sits 1.9 units up. Scales below 0.7 count as 0.7, giving 1.33,
            // and the sine adds a bob of plus or minus 0.08.
            transform.position = victim.transform.position
                + new Vector3(0f, h + Mathf.Sin(Time.time * 4f) * 0.08f, 0f);
            // Spins a quarter turn per second, independent of frame rate.
            transform.Rotate(0f, 0f, 90f * Time.deltaTime);
        }
    }
}
