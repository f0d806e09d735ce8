/*
 * Lets a block teleport the player to a free spot beside the nearest enemy, and after Stay seconds
 * snaps them back to where they blocked from. The owning client picks the landing spot with the
 * Placement helpers and sends RPCA_Go. Each client receiving it teleports the player and draws a
 * spinning home marker. Only the owner schedules RPCA_Back. The out_ flag refuses a second blink
 * while one is in flight. The trip counter, bumped by each blink and each Clear, lets a stale
 * return timer see that it is out of date and do nothing.
 */
using HarmonyLib;
using UnityEngine;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>Shared placement rules.</summary>
    internal static class Placement
    {
        /// <summary>
        /// True when a circle of radius r at p overlaps a non-trigger collider on the ground mask
        /// that is not part of a Player. Other bodies never count as blocking a landing spot.
        /// </summary>
        internal static bool Solid(Vector2 p, float r)
        {
            Collider2D[] hits = Physics2D.OverlapCircleAll(p, r, ZenUtil.GroundMask);
            for (int i = 0; i < hits.Length; i++)
            {
                Collider2D c = hits[i];
                if (c == null || c.isTrigger) continue;
                if (c.GetComponentInParent<Player>() != null) continue;   // walls/floor only, never a figure
                return true;
            }
            return false;
        }

        internal static Vector2 OpenNear(Vector2 p, float r)
        {
            if (!Solid(p, r)) return p;
            // Searches outward in 16 rings, 0.5 apart, from 0.5 to 8 units, with 16 directions per
            // ring. Odd-indexed directions get a small extra angle so the probes don't line up. It
            // returns the first free point. If all 256 probes are solid, it gives back p
            // unchanged.
            for (float d = 0.5f; d <= 8f; d += 0.5f)
                for (int i = 0; i < 16; i++)
                {
                    float a = i / 16f * Mathf.PI * 2f + (i % 2 == 0 ? 0f : 0.19634955f);
                    Vector2 c = p + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * d;
                    if (!Solid(c, r)) return c;
                }
            return p;
        }

        /// <summary>
        /// Compares squared distances, so no square root is needed. The strict &lt; keeps the first
        /// of two equally near enemies. It returns null when there is no owner, no PlayerManager,
        /// or no active player on another team.
        /// </summary>
        internal static Player ClosestEnemy(Player owner, Vector2 from)
        {
            Player best = null;
            float bestD = float.MaxValue;
            if (owner == null || PlayerManager.instance == null) return null;
            foreach (Player o in PlayerManager.instance.players)
            {
                if (o == null || o == owner || o.teamID == owner.teamID || !ZenUtil.IsActive(o)) continue;
                float dd = ((Vector2)o.transform.position - from).sqrMagnitude;
                if (dd < bestD) { bestD = dd; best = o; }
            }
            return best;
        }
    }

    /// <summary>
    /// Each block BLINKS to behind the closest enemy, tethered: after a beat the tether pulls you
    /// back home.
    /// </summary>
    public class Blink : StackingEffect
    {
        /// <summary>
        /// Stay is also reused below as the vertical offset of the second landing try.
        /// </summary>
        public const float Stay = 1.5f;       // seconds you stay before the tether pulls you home
        public const float Behind = 2.2f;     // how far behind them you land

        private Player player;
        private Block block;
        /// <summary>
        /// True from RPCA_Go until RPCA_Back or Clear. While it is set, further blocks do nothing.
        /// </summary>
        private bool out_;
        /// <summary>
        /// Bumped by every blink and every Clear. A pending return timer fires only if the value it
        /// captured still matches.
        /// </summary>
        private int trip;
        private Vector2 home;
        private SpriteRenderer marker;
        internal static readonly Color Col = new Color(0.62f, 0.4f, 1f, 1f);

        void Start()
        {
            player = GetComponentInParent<Player>();
            // Without a Player above it the effect has nothing to act on, so it removes its own
            // object. The OnBlock and reset subscriptions are undone in OnDestroy.
            if (player == null) { Destroy(gameObject); return; }
            block = player.data.block;
            block.BlockAction += OnBlock;
            ZenCleanup.OnReset += Clear;
        }

        void OnDestroy()
        {
            if (block != null) block.BlockAction -= OnBlock;
            ZenCleanup.OnReset -= Clear;
            Clear();
        }

        /// <summary>
        /// Cancels any pending return by bumping trip and drops the marker, but does not teleport
        /// the player home. It runs on ZenCleanup.OnReset and on destroy.
        /// </summary>
        private void Clear()
        {
            out_ = false;
            trip++;
            if (marker != null) UnityEngine.Object.Destroy(marker.gameObject);
            marker = null;
        }

        private void OnBlock(BlockTrigger.BlockTriggerType trigger)
        {
            // Only the owning client decides a blink, and never while already out or inactive.
            if (player == null || !ZenUtil.IsMine(player) || out_ || !ZenUtil.IsActive(player)) return;

            Vector2 from = player.transform.position;
            Player target = Placement.ClosestEnemy(player, from);
            if (target == null) return;
            Vector2 tp = target.transform.position;

            // LANDING: behind them, a little higher, up onto their head, then their other side;
            // failing all of these, pushed out to open air.
            float r = 0.8f * Mathf.Max(0.6f, player.transform.localScale.x);
            // dir points from the blinker toward the target, so +dir*Behind lands on the target's
            // far side. Example: from.x=0 and tp.x=5 give dir=1, so the first try is x=7.2 at the
            // target's height.
            float dir = tp.x >= from.x ? 1f : -1f;
            Vector2[] tries = new Vector2[]
            {
                tp + new Vector2(dir * Behind, 0f),          // behind them, same height
                tp + new Vector2(dir * Behind, Stay),        // behind them, a little higher
                tp + new Vector2(0f, 2.6f),                  // up onto their head
                tp + new Vector2(-dir * Behind, 0f),         // through them — their other side
            };
            // Fallback when every try is solid: start from the first try, then OpenNear pushes it
            // out to the nearest free point.
            Vector2 land = tp + new Vector2(dir * Behind, 0f);
            bool found = false;
            foreach (Vector2 t in tries)
                if (!Placement.Solid(t, r)) { land = t; found = true; break; }
            if (!found) land = Placement.OpenNear(land, r);

            // The owner's pre-blink position travels with the RPC, so each client stores the same
            // home.
            NetworkingManager.RPC(typeof(Blink), nameof(RPCA_Go), player.playerID, land.x, land.y, from.x, from.y);
        }

        [UnboundRPC]
        private static void RPCA_Go(int id, float x, float y, float hx, float hy)
        {
            Player p = ZenUtil.GetPlayer(id);
            Blink b = ZenUtil.GetEffect<Blink>(p);
            if (b == null || !ZenUtil.IsActive(p)) return;

            Vector2 from = p.transform.position;
            b.home = new Vector2(hx, hy);
            b.out_ = true;
            // Captured so the return timer can tell whether a later blink or Clear has superseded
            // this one.
            int myTrip = ++b.trip;

            Fx(from, new Vector2(x, y));
            ZenUtil.Teleport(p, new Vector2(x, y));

            // Replaces any leftover marker from an earlier trip before drawing the new one at
            // home.
            if (b.marker != null) UnityEngine.Object.Destroy(b.marker.gameObject);
            b.marker = ZenSprites.MakeSprite("Zen_BlinkHome", ZenSprites.Load("Spr_ZenRing.png", 1f), b.home, new Color(Col.r, Col.g, Col.b, 0.5f), 12);
            b.marker.transform.localScale = Vector3.one * 1.8f;

            // Only the owner's client runs the timer, so RPCA_Back is sent once rather than once
            // per client.
            if (ZenUtil.IsMine(p))
                Plugin.Instance.ExecuteAfterSeconds(Stay, () =>
                {
                    // Skips the return if the effect or player is gone, trip has moved on, or the
                    // player has already returned.
                    if (b == null || p == null || b.trip != myTrip || !b.out_) return;
                    NetworkingManager.RPC(typeof(Blink), nameof(RPCA_Back), id, myTrip);
                });
        }

        [UnboundRPC]
        private static void RPCA_Back(int id, int tripNo)
        {
            Player p = ZenUtil.GetPlayer(id);
            Blink b = ZenUtil.GetEffect<Blink>(p);
            // Only the out_ flag guards here. The marker is removed even if the player has since
            // become inactive; in that case the teleport home is skipped.
            if (b == null || !b.out_) return;
            b.out_ = false;
            if (b.marker != null) UnityEngine.Object.Destroy(b.marker.gameObject);
            b.marker = null;
            if (!ZenUtil.IsActive(p)) return;
            Fx(p.transform.position, b.home);
            ZenUtil.Teleport(p, b.home);
        }

        /// <summary>
        /// Bursts at both ends, a puff at the start, and 8 puffs at even steps from a to `to`
        /// inclusive (i/7 runs 0..1), plus one sound.
        /// </summary>
        private static void Fx(Vector2 a, Vector2 to)
        {
            ZenFx.Burst(a, new Color(Col.r, Col.g, Col.b, 0.7f), 0.5f, 2.6f, 0.25f);
            ZenFx.Burst(to, new Color(Col.r, Col.g, Col.b, 0.7f), 2.6f, 0.4f, 0.25f);
            ZenFx.Puff(a, new Color(0.8f, 0.7f, 1f, 0.8f), 8, 4f, 0.12f, 0.35f);
            for (int i = 0; i < 8; i++)
                ZenFx.Puff(Vector2.Lerp(a, to, i / 7f), new Color(Col.r, Col.g, Col.b, 0.6f), 1, 0.5f, 0.14f, 0.3f);
            ZenAudio.Play("Sfx_Zap.wav", 0.06f, 1.6f);
        }

        void Update()
        {
            // The marker spins at 180° per second, and its alpha pulses between 0.15 and 0.55.
            if (marker == null) return;
            marker.transform.Rotate(0f, 0f, 180f * Time.deltaTime);
            marker.color = new Color(Col.r, Col.g, Col.b, 0.35f + 0.2f * Mathf.Sin(Time.time * 10f));
        }
    }
}
