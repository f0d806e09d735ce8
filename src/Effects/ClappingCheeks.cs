/*
 * Deals a one-time downward hit to enemies underneath an airborne player and shows a travelling
 * pink wave for it. ClappingCheeks runs detection each frame on the owning client only, applies
 * the damage there, then broadcasts an RPC. Every client's RPC handler spawns a ClapWave under the
 * shared sprite root and plays the clap sound. The clapped set is the only state kept between
 * frames: it fills as targets are hit and empties on landing or deactivation, so each target can
 * be hit once per airborne stretch. ClapWave animates itself and destroys itself on timeout or on
 * a cleanup reset.
 */
using System.Collections.Generic;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Clapping Cheeks: while airborne, each enemy directly below you is hit once per jump. The damage
    // lands at once; a wave then travels from you down to the target.
    public class ClappingCheeks : StackingEffect
    {
        /// <summary>
        /// Multiplied by Stacks at hit time, so two stacks deal 20.
        /// </summary>
        public const float Damage = 10f;
        public const float MaxHeight = 9f;
        internal static readonly Color Wave = new Color(1f, 0.55f, 0.75f, 1f);

        /// <summary>
        /// Player IDs already hit during the current airborne stretch.
        /// </summary>
        private readonly HashSet<int> clapped = new HashSet<int>();
        private Player player;

        private void Start() { player = GetComponentInParent<Player>(); }

        private void Update()
        {
            if (player == null || !ZenUtil.IsMine(player)) return;
            if (!ZenUtil.IsActive(player) || player.data.isGrounded) { clapped.Clear(); return; }

            Vector2 me = player.transform.position;
            foreach (Player t in ZenUtil.Enemies(player, me, 11f))
            {
                if (clapped.Contains(t.playerID)) continue;
                Vector2 d = me - (Vector2)t.transform.position;
                // The target must be 1 to 9 units below and horizontally within 0.5 plus half its
                // hit radius; with a hit radius of 1 that allows 1.0 either side. A target closer
                // than 1 unit vertically is skipped without being marked, so it can still be hit
                // later in the same jump.
                if (d.y < 1f || d.y > MaxHeight || Mathf.Abs(d.x) > 0.5f + ZenUtil.HitRadius(t) * 0.5f) continue;
                if (Blocked(me, t)) continue;
                // Marked before the damage call so later frames skip this target.
                clapped.Add(t.playerID);
                ZenUtil.Damage(player, t, Damage * Stacks, Vector2.down);
                NetworkingManager.RPC(typeof(ClappingCheeks), nameof(RPCA_Clap), player.playerID, t.playerID);
            }
        }

        // any non-player ground collider between us and the target blocks the clap
        private static bool Blocked(Vector2 from, Player to)
        {
            Vector2 d = (Vector2)to.transform.position - from;
            // Every hit on the ground mask along the segment is checked, and player colliders are
            // passed over so only terrain blocks.
            foreach (RaycastHit2D h in Physics2D.RaycastAll(from, d.normalized, d.magnitude, ZenUtil.GroundMask))
                if (h.collider != null && h.collider.GetComponentInParent<Player>() == null) return true;
            return false;
        }

        // the wave and the sound effect on every client
        [UnboundRPC]
        private static void RPCA_Clap(int fromId, int toId)
        {
            Player a = ZenUtil.GetPlayer(fromId), b = ZenUtil.GetPlayer(toId);
            // Either ID may not resolve on this client, and then no wave is spawned.
            if (a == null || b == null) return;
            GameObject go = new GameObject("Zen_ClapWave");
            go.transform.SetParent(ZenSprites.Root, false);
            go.AddComponent<ClapWave>().Init(a.transform.position, b);
            // A random pitch between 0.95 and 1.08 varies repeated claps.
            ZenAudio.Play("Sfx_Clap.wav", 0.25f, UnityEngine.Random.Range(0.95f, 1.08f));
        }
    }

    // Three staggered rings rush from the clapper to the target, expanding as they travel.
    public class ClapWave : MonoBehaviour
    {
        /// <summary>
        /// Seconds for a ring to reach the target; also when the victim stops being tracked and the
        /// impact burst fires.
        /// </summary>
        public const float Travel = 0.18f;
        private readonly List<LineRenderer> rings = new List<LineRenderer>();
        private Vector2 from, to;
        private Player victim;
        private float age;

        public void Init(Vector2 a, Player v)
        {
            // The end point is refreshed from the victim each frame until Travel elapses.
            victim = v; from = a; to = v.transform.position;
            for (int i = 0; i < 3; i++)
            {
                LineRenderer r = EffectKit.Line(transform, "Zen_ClapRing", 0.12f, ClappingCheeks.Wave, 14, 3);
                r.positionCount = 13;
                rings.Add(r);
            }
            ZenFx.Burst(from, new Color(ClappingCheeks.Wave.r, ClappingCheeks.Wave.g, ClappingCheeks.Wave.b, 0.6f), 0.4f, 2.2f, 0.2f);
            // Subscribed so a reset removes in-flight waves; OnDestroy unsubscribes so the static
            // event holds no destroyed instance.
            ZenCleanup.OnReset += Kill;
        }

        private void OnDestroy() { ZenCleanup.OnReset -= Kill; }
        /// <summary>
        /// The Unity null check covers a reset arriving after the object was already destroyed.
        /// </summary>
        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            age += Time.deltaTime;
            if (victim != null && age < Travel) to = victim.transform.position;
            float life = Travel + 0.05f + 0.2f;
            if (age > life) { Destroy(gameObject); return; }

            // Falls back to straight down when the target sits almost on the start point, so a
            // near-zero vector is never normalized.
            Vector2 dir = to - from, axis = dir.sqrMagnitude > 0.01f ? dir.normalized : Vector2.down;
            Vector2 perp = new Vector2(-axis.y, axis.x);
            for (int r = 0; r < rings.Count; r++)
            {
                // Each ring starts 0.05 s after the previous one: ring 2 begins at 0.1 s and
                // reaches the target at 0.28 s.
                float t = Mathf.Clamp01((age - r * 0.05f) / Travel);
                float girth = 0.5f + t * 1.6f;
                Vector2 c = from + dir * t;
                for (int i = 0; i < 13; i++)
                {
                    float u = i / 12f * 2f - 1f;
                    // The 13 points span u from -1 to 1 across the path, and the (1 - u²) term
                    // bows the middle forward along the axis, so each ring is an arc growing from
                    // girth 0.5 to 2.1 as it travels.
                    rings[r].SetPosition(i, c + perp * u * girth + axis * (1 - u * u) * girth * 0.45f);
                }
                // Alpha is 0 until the ring has started, 1 while it travels, then fades linearly
                // over 0.2 s after its own arrival time.
                float a = (1f - Mathf.Clamp01((age - Travel - r * 0.05f) / 0.2f)) * (t > 0 ? 1f : 0f);
                rings[r].startColor = rings[r].endColor = new Color(ClappingCheeks.Wave.r, ClappingCheeks.Wave.g, ClappingCheeks.Wave.b, 0.85f * a);
            }
            // True only on the frame in which age crosses Travel, so the impact effects fire once.
            if (age >= Travel && age - Time.deltaTime < Travel)
            {
                ZenFx.Burst(to, new Color(ClappingCheeks.Wave.r, ClappingCheeks.Wave.g, ClappingCheeks.Wave.b, 0.7f), 0.3f, 2.4f, 0.22f);
                ZenFx.Puff(to, ClappingCheeks.Wave, 6, 6f, 0.1f, 0.3f);
                // The shake plays only on the victim's own client.
                if (victim != null && ZenUtil.IsMine(victim)) EffectKit.Shake(Vector2.down * 1.2f);
            }
        }
    }
}
