/*
 * A pet that throws a close enemy to a random open spot 15–20 units from its owner. Only the
 * owner's client runs the 5 s cooldown and searches for the spot. It then broadcasts the victim
 * and the chosen coordinates, so every client warps the victim to the same point and plays the
 * same bursts.
 */
using System.Linq;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // PET MIRROR — warps an enemy who comes close to a clear spot
    // 15-20 units away, 5 s cooldown.
    public class PetMirror : Summon
    {
        public const float TriggerRadius = 3.5f;
        public const float Cooldown = 5f;
        public const float MinHop = 15f;
        public const float MaxHop = 20f;
        internal static readonly Color Warp = new Color(0.75f, 0.85f, 1f, 0.9f);

        protected override string SpriteFile => "Spr_Pet_Mirror.png";
        /// <summary>
        /// The cooldown countdown, in seconds. It is advanced only on the owner's client.
        /// </summary>
        private float ready;

        protected override void OnUpdate()
        {
            if (!ZenUtil.IsMine(owner)) return;          // owner measures & asks (shared ready clock)
            ready -= Time.deltaTime;
            if (ready > 0f) return;
            Vector2 me = owner.transform.position;
            // The trigger circle is centred on the owner, not on the pet. The first target with a
            // clear line from the owner is chosen.
            Player v = ZenUtil.Targets(owner, me, TriggerRadius, false)
                     .FirstOrDefault(x => Clear(me, x.transform.position));
            // When no free spot is found, the cooldown is not spent and the search repeats on the
            // next frame.
            if (v == null || !FindSpot(v, out Vector2 spot)) return;
            ready = Cooldown;
            NetworkingManager.RPC(typeof(PetMirror), nameof(RPCA_Warp),
                owner.playerID, v.playerID, spot.x, spot.y);
        }

        private bool FindSpot(Player victim, out Vector2 spot)
        {
            Vector2 o = owner.transform.position;
            float hr = ZenUtil.HitRadius(victim) + 0.2f;
            // Samples up to 48 random points on a ring 15–20 units around the owner, taking the
            // first acceptable one.
            for (int i = 0; i < 48; i++)
            {
                float ang = UnityEngine.Random.value * Mathf.PI * 2f;
                float dist = UnityEngine.Random.Range(MinHop, MaxHop);
                Vector2 c = o + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * dist;
                // When screen bounds are available, points within 1 unit of any edge are rejected.
                if (ZenUtil.ScreenBounds(out Vector2 lo, out Vector2 hi)
                    && (c.x < lo.x + 1f || c.x > hi.x - 1f || c.y < lo.y + 1f || c.y > hi.y - 1f))
                    continue;
                // The probe circle is the victim's hit radius plus 0.2, so the victim fits at the
                // spot with a small margin.
                Collider2D[] col = Physics2D.OverlapCircleAll(c, hr, ZenUtil.GroundMask);
                // Only wall geometry in the footprint blocks the spot;
                // colliders belonging to players are ignored.
                bool blocked = false;
                if (col != null)
                    foreach (Collider2D k in col)
                    {
                        if (k == null) continue;
                        // Any collider that has no Player above it in the hierarchy blocks the
                        // spot.
                        if (k.GetComponentInParent<Player>() == null) { blocked = true; break; }
                    }
                if (blocked) continue;
                spot = c;
                return true;
            }
            // On failure, spot holds the owner's position. The caller ignores it because the
            // method returns false.
            spot = o;
            return false;
        }

        [UnboundRPC]
        private static void RPCA_Warp(int ownerId, int targetId, float x, float y)
        {
            PetMirror pet = Summon.Of<PetMirror>(ownerId);
            Player v = ZenUtil.GetPlayer(targetId);
            if (v == null) return;
            // A missing pet only skips the connecting line; the victim is still warped.
            if (pet != null) PetLine.Flash(pet.PetPos, v.transform.position, Warp,
                0.15f, 0.3f, null, null);
            ZenFx.Burst(v.transform.position, Warp, 0.3f, 2f, 0.3f);
            // Bursts are played at both the old and the new position.
            ZenUtil.Warp(v, new Vector2(x, y));
            ZenFx.Burst(new Vector2(x, y), Warp, 0.3f, 2f, 0.3f);
        }
    }
}
