/*
 * Blocking picks the first teammate, or the blocker when alone, and broadcasts one throw RPC
 * carrying the owner, the target and a random snack index, so every client shows the same snack.
 * Each client then spawns its own sprite with a SnackFlight. The flight arcs from above the owner
 * to the target's current position over FlightTime seconds and heals the target on arrival. If the
 * target is gone or inactive, the snack dissolves in crumbs instead.
 */
using ModdingUtils.Utils;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using System.Linq;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Blocking throws a care package at the first teammate: a snack arcs over there
    /// and restores some of their health.
    /// </summary>
    public class SnackRun : BlockAbility
    {
        public const float CooldownSeconds = 8f;
        public const float HealFraction = 0.25f;
        public const float FlightTime = 0.7f;
        public const float Arc = 4f;
        public const int SnackKinds = 7; // Spr_Snack0..6.png

        internal static readonly Color Crumbs = new Color(0.95f, 0.75f, 0.4f, 1f);

        protected override float BaseCooldown => CooldownSeconds;
        protected override Color PipColor => Crumbs;

        protected override bool OnBlockOwner()
        {
            Player mate = ZenUtil.Teammates(player).FirstOrDefault() ?? player; // alone: throws it to self
            // The snack kind is rolled once, here on the blocker's client. Random.Range with int
            // bounds excludes the upper bound, so it yields 0..6.
            NetworkingManager.RPC(typeof(SnackRun), nameof(RPCA_Throw), player.playerID, mate.playerID, Random.Range(0, SnackKinds));
            return true;
        }

        [UnboundRPC]
        private static void RPCA_Throw(int ownerId, int mateId, int kind)
        {
            Player owner = ZenUtil.GetPlayer(ownerId);
            Player mate = ZenUtil.GetPlayer(mateId);
            if (owner == null || mate == null) return;

            // Clamping keeps the file name within Spr_Snack0..6 even if kind is out of range. The
            // sprite starts 0.6 units above the owner, the same point the flight starts from.
            SpriteRenderer snack = ZenSprites.MakeSprite("Zen_Snack",
                ZenSprites.Load("Spr_Snack" + Mathf.Clamp(kind, 0, SnackKinds - 1) + ".png", 1.1f),
                owner.transform.position + Vector3.up * 0.6f, Color.white, 16);
            SnackFlight flight = snack.gameObject.AddComponent<SnackFlight>();
            // The self flag is true only when no teammate was found, and it gives the higher toss.
            flight.Init(owner.transform.position + Vector3.up * 0.6f, mate, mate == owner);
        }
    }

    /// <summary>Flies the snack - one instance per client (not synced)</summary>
    public class SnackFlight : MonoBehaviour
    {
        private Vector2 from;
        private Player mate;
        private float t, spin;
        /// <summary>
        /// Default toss height.
        /// </summary>
        private float arc = SnackRun.Arc;

        public void Init(Vector2 start, Player target, bool self)
        {
            from = start;
            mate = target;
            spin = Random.Range(-720f, 720f); // snacks tumble end over end
            if (self) arc = 7f; // thrown at yourself: a bigger toss
        }

        private void Update()
        {
            if (mate == null || !ZenUtil.IsActive(mate))
            {
                ZenFx.Puff(transform.position, SnackRun.Crumbs, 6, 4f, 0.18f, 0.5f);
                Destroy(gameObject);
                return;
            }
            // t runs from 0 to 1 in FlightTime seconds. At 60 fps each frame adds about 0.024, so
            // arrival takes about 42 frames.
            t += Time.deltaTime / SnackRun.FlightTime;
            Vector2 to = mate.transform.position;
            // The end point is read every frame, so the snack follows a moving mate. The sine lift
            // is 0 at both ends and peaks at mid-flight, e.g. 4 units up at t = 0.5, or 7 for a
            // self toss.
            Vector2 pos = Vector2.Lerp(from, to, t) + Vector2.up * (Mathf.Sin(Mathf.Clamp01(t) * Mathf.PI) * arc);
            transform.position = pos;
            transform.Rotate(0f, 0f, spin * Time.deltaTime);

            // Lerp and Clamp01 pin the final frame onto the mate even when t overshoots 1. The
            // heal that follows is a quarter of max health, e.g. 25 for 100.
            if (t < 1f) return;

            // arrived: each client heals the mate where the snack lands
            mate.data.healthHandler.Heal(mate.data.maxHealth * SnackRun.HealFraction);
            ZenFx.Puff(to, SnackRun.Crumbs, 12, 6f, 0.15f, 0.5f);
            ZenFx.Puff(to + Vector2.up * 0.5f, new Color(0.4f, 1f, 0.5f), 5, 3f, 0.15f, 0.7f);
            ZenFx.Burst(to, new Color(0.4f, 1f, 0.5f, 0.6f), 0.3f, 2f, 0.25f);
            Destroy(gameObject);
        }
    }
}
