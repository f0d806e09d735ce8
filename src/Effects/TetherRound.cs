/*
 * Builds the two-hit chain effect. The bullet mod attaches a hit effect that, on the shooter's own
 * client, reports each enemy hit to OwnerHit, which either marks the victim or, given a fresh mark
 * on another active player, broadcasts a link. Every client then creates its own Tether object
 * that draws the chain, pulls the players it controls toward each other, and stuns both on a slam;
 * only the owner's client decides when the slam happens and broadcasts it.
 */
using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using UnboundLib.Utils;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Tether Round: the first enemy the shooter hits is marked. Hitting another
    /// enemy within 8s links the two with a chain that pulls them together; when
    /// they meet, both stall, or the pull runs out, both are stunned.
    /// </summary>
    public class TetherRound : BulletMod
    {
        protected override void OnBulletStart()
        {
            var hit = bullet.GetComponentInChildren<ProjectileHit>();
            if (hit == null) return;
            // An existing TetherHit on the bullet is reused, and the Contains check keeps it from
            // entering the effect list twice.
            var th = bullet.GetComponent<TetherHit>() ?? bullet.AddComponent<TetherHit>();
            th.shooter = shooter;
            if (hit.effects != null && !hit.effects.Contains(th)) hit.effects.Add(th);
        }
    }

    /// <summary>Hit effect carried by the projectile: reports enemy hits of the
    /// local shooter to the tether logic and lets the bullet continue.</summary>
    public class TetherHit : RayHitEffect
    {
        public Player shooter;

        private int lastFrame = -1; // at most one hit per frame

        public override HasToReturn DoHitEffect(HitInfo hit)
        {
            if (lastFrame == Time.frameCount) return HasToReturn.canContinue;
            lastFrame = Time.frameCount;
            // Only the shooter's own client goes further, so each hit is reported once and marks
            // are kept only there.
            if (hit == null || hit.transform == null || shooter == null || !ZenUtil.IsMine(shooter)) return HasToReturn.canContinue;
            var victim = hit.transform.GetComponentInParent<Player>();
            if (victim == null || victim.teamID == shooter.teamID || !ZenUtil.IsActive(victim)) return HasToReturn.canContinue;
            Tether.OwnerHit(shooter, victim);
            return HasToReturn.canContinue;
        }
    }

    public class Tether : MonoBehaviour
    {
        public const float MarkTime = 8f;
        public const float PullSpeed = 42f;
        public const float MaxPull = 1.6f;
        public const float Stun = 1f;

        class Mark { public int id; public float time; }
        internal static readonly Color Chain = new Color(0.42f, 0.42f, 0.48f, 1f); // gunmetal
        /// <summary>
        /// Per owner playerID: the marked player's ID and the time the mark was made.
        /// </summary>
        private static readonly Dictionary<int, Mark> marks = new Dictionary<int, Mark>();
        private static readonly List<Tether> links = new List<Tether>();
        private Player owner, a, b;
        private float age;
        private float stillFor;
        private bool done;
        private LineRenderer line;

        internal static void OwnerHit(Player owner, Player victim)
        {
            if (marks.TryGetValue(owner.playerID, out var m))
            {
                var first = ZenUtil.GetPlayer(m.id);
                // Example: a mark made at 10s followed by a hit on a different active enemy at 17s
                // links the two; the same hit at 19s falls through and that enemy becomes the new
                // mark.
                if (Time.time - m.time <= MarkTime && first != null && ZenUtil.IsActive(first) && first != victim)
                {
                    // the mark is used up by the link
                    marks.Remove(owner.playerID);
                    NetworkingManager.RPC(typeof(Tether), nameof(RPCA_Link), owner.playerID, first.playerID, victim.playerID);
                    return;
                }
                // A repeat hit on the marked player within the window keeps the old time, so it
                // does not extend the 8-second window.
                if (first == victim && Time.time - m.time <= MarkTime) return; // already marked; nothing to do
            }
            // Reached with no mark, an expired one, or a first player gone or inactive; the new
            // mark replaces any older one.
            marks[owner.playerID] = new Mark { id = victim.playerID, time = Time.time };
            NetworkingManager.RPC(typeof(Tether), nameof(RPCA_Tag), victim.playerID);
        }

        [UnboundRPC]
        private static void RPCA_Tag(int victimId)
        {
            var v = ZenUtil.GetPlayer(victimId);
            if (v == null) return;
            ZenFx.Burst(v.transform.position, Chain, 0.3f, 2f, 0.25f);
            ZenFx.Puff(v.transform.position, new Color(0.7f, 0.7f, 0.75f, 0.8f), 6, 4f, 0.12f, 0.4f);
        }

        [UnboundRPC]
        private static void RPCA_Link(int ownerId, int aId, int bId)
        {
            var own = ZenUtil.GetPlayer(ownerId);
            var pa = ZenUtil.GetPlayer(aId);
            var pb = ZenUtil.GetPlayer(bId);
            // A client that cannot resolve all three players creates no link.
            if (own == null || pa == null || pb == null) return;
            var go = new GameObject("Zen_Tether");
            go.transform.SetParent(ZenSprites.Root, false);
            var t = go.AddComponent<Tether>();
            t.owner = own;
            t.a = pa;
            t.b = pb;
            links.Add(t);
        }

        [UnboundRPC]
        private static void RPCA_Slam(int aId, int bId)
        {
            foreach (var t in links.ToArray())
                if (t != null && t.a != null && t.b != null && t.a.playerID == aId && t.b.playerID == bId) t.Slam();
        }

        void Start()
        {
            line = gameObject.AddComponent<LineRenderer>();
            line.material = ZenSprites.LineMaterial;
            line.positionCount = 2;
            line.startWidth = line.endWidth = 0.16f;
            line.startColor = line.endColor = Chain;
            line.sortingLayerName = "MostFront";
            line.sortingOrder = 12;
            ZenFx.Burst(a.transform.position, Chain, 0.3f, 2f, 0.2f);
            ZenFx.Burst(b.transform.position, Chain, 0.3f, 2f, 0.2f);
        }

        void OnDestroy() { links.Remove(this); }

        private void Slam()
        {
            // Repeated slam RPCs for the same link stun only once.
            if (done) return;
            done = true;
            foreach (var p in new[] { a, b })
            {
                if (p == null) continue;
                // The stun is applied on every client; zeroing the velocity is left to the client
                // that controls that player.
                p.data.stunHandler.AddStun(Stun);
                ZenFx.Burst(p.transform.position, Color.white, 0.4f, 2.6f, 0.25f);
                ZenFx.Puff(p.transform.position, new Color(0.85f, 0.85f, 0.9f), 10, 7f, 0.2f, 0.4f);
                if (ZenUtil.IsMine(p)) ZenUtil.SetVelocity(p, Vector2.zero);
            }
            Destroy(gameObject);
        }

        void Update()
        {
            if (done) return;
            age += Time.deltaTime;
            // 2.6s is a hard limit that removes the chain without any stun if no slam arrives; the
            // owner's client asks for a slam once MaxPull, 1.6s, has passed.
            if (a == null || b == null || !ZenUtil.IsActive(a) || !ZenUtil.IsActive(b) || age > 2.6f)
            {
                Destroy(gameObject);
                return;
            }
            var pa = (Vector2)a.transform.position;
            var pb = (Vector2)b.transform.position;
            if (line != null)
            {
                line.SetPosition(0, pa);
                line.SetPosition(1, pb);
            }
            // each client pulls the linked players it controls toward each other
            var dir = (pb - pa).sqrMagnitude > 0.001f ? (pb - pa).normalized : Vector2.right;
            // Velocities are set every frame at 42 along the line, a toward b and b toward a; when
            // the two are within about 0.03 units the direction falls back to the right.
            if (ZenUtil.IsMine(a)) ZenUtil.SetVelocity(a, dir * PullSpeed);
            if (ZenUtil.IsMine(b)) ZenUtil.SetVelocity(b, -dir * PullSpeed);
            if (owner == null || !ZenUtil.IsMine(owner)) return;

            // Example: hit radii of 0.5 each give a touch distance of 1.3.
            float touch = ZenUtil.HitRadius(a) + ZenUtil.HitRadius(b) + 0.3f;
            var va = Traverse.Create(a.data.playerVel).Field("velocity").GetValue<Vector2>();
            var vb = Traverse.Create(b.data.playerVel).Field("velocity").GetValue<Vector2>();
            // both nearly still for a moment also ends the pull with a slam
            stillFor = age > 0.2f && va.magnitude < 6f && vb.magnitude < 6f ? stillFor + Time.deltaTime : 0f;
            // Stillness counts only after 0.2s and resets whenever either speed reaches 6, so both
            // must stay below 6 for more than 0.15s in a row; the slam is broadcast so every
            // client stuns both players.
            if (Vector2.Distance(pa, pb) <= touch || stillFor > 0.15f || age > MaxPull)
                NetworkingManager.RPC(typeof(Tether), nameof(RPCA_Slam), a.playerID, b.playerID);
        }
    }
}
