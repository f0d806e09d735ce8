/*
 * Holds the status and visual pieces of a grapple. GrappleSlow cuts a victim's movementSpeed to
 * 30% for 1.5 s, and a repeat hit refreshes the timer instead of stacking. GrappleRing draws a
 * flattened gold ring under the victim that fades out over Life seconds. GrappleMark remembers for
 * 5 s which player marked a victim, and the HealthHandler.DoDamage prefix multiplies that player's
 * damage to the victim by 1.2. GrappleFx builds the particle, bolt and sound bursts. The
 * components hook ZenCleanup.OnReset to tear themselves down and unhook in OnDestroy.
 */
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>The grapple snare, on whoever it caught.</summary>
    public class GrappleSlow : MonoBehaviour
    {
        private Player p;
        private float left;
        /// <summary>
        /// True while the 0.3 multiplier is baked into the victim's stats, so it is undone exactly
        /// once.
        /// </summary>
        private bool applied;

        /// <summary>Slow a victim for a short while. Ticked down in Update, not a coroutine.</summary>
        public static void Give(Player victim)
        {
            // Immune victims get neither the slow nor a refresh.
            if (victim == null || Immunity.Blocks(victim)) return;

            GrappleSlow ex = victim.GetComponent<GrappleSlow>();
            // An existing slow only gets its timer reset to 1.5 s. Speed is not cut again, so
            // repeated hits never compound.
            if (ex != null) { ex.left = 1.5f; return; }

            GrappleSlow s = victim.gameObject.AddComponent<GrappleSlow>();
            s.p = victim;
            s.left = 1.5f;
            // Example: movementSpeed 10 becomes 3, and dividing by 0.3 later restores 10.
            victim.data.stats.movementSpeed *= 0.3f;
            s.applied = true;
            ZenCleanup.OnReset += s.End;
        }

        private void Update()
        {
            left -= Time.deltaTime;
            // The slow ends when time runs out, or when the victim is gone or inactive.
            if (left <= 0f || p == null || !ZenUtil.IsActive(p)) End();
        }

        /// <summary>
        /// Restores speed and clears applied before destroying, so OnDestroy doesn't divide a
        /// second time.
        /// </summary>
        private void End()
        {
            if (applied && p != null) p.data.stats.movementSpeed /= 0.3f;
            applied = false;
            if (this != null) UnityEngine.Object.Destroy(this);
        }

        /// <summary>
        /// Covers removal by any other path, restoring speed only if End hasn't already done so.
        /// </summary>
        private void OnDestroy()
        {
            ZenCleanup.OnReset -= End;
            if (applied && p != null) p.data.stats.movementSpeed /= 0.3f;
            applied = false;
        }
    }

    /// <summary>Gold ring under whoever the grapple caught.</summary>
    public class GrappleRing : MonoBehaviour
    {
        public const float Life = 1.3f;
        private Player p;
        private float age;
        private SpriteRenderer ring, inner;

        public static void Show(Player victim)
        {
            if (victim == null) return;

            GameObject go = new GameObject("Zen_GrappleRing");
            // Parented under ZenSprites.Root. The two sprites are separate objects that OnDestroy
            // removes.
            go.transform.SetParent(ZenSprites.Root, false);
            GrappleRing g = go.AddComponent<GrappleRing>();
            g.p = victim;
            g.ring = ZenSprites.MakeSprite("Zen_GrappleRingOuter", ZenSprites.Load("Spr_ForceRing.png", 1f), victim.transform.position, GrappleArm.Gold, 9);
            g.inner = ZenSprites.MakeSprite("Zen_GrappleRingInner", ZenSprites.Circle, victim.transform.position, new Color(1f, 0.75f, 0.2f, 0.18f), 8);
            ZenCleanup.OnReset += g.Kill;
        }

        /// <summary>
        /// The null check guards a reset callback that arrives after the component is already gone.
        /// </summary>
        private void Kill()
        {
            if (this != null) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            ZenCleanup.OnReset -= Kill;
            if (ring != null) Destroy(ring.gameObject);
            if (inner != null) Destroy(inner.gameObject);
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (age >= Life || p == null || !ZenUtil.IsActive(p))
            {
                Kill();
                return;
            }

            // Size and offset scale with the victim, floored at 0.7, and the ring sits below the
            // body.
            float size = 1.9f * Mathf.Max(0.7f, p.transform.localScale.x);
            Vector3 at = p.transform.position + Vector3.down * 0.8f * Mathf.Max(0.7f, p.transform.localScale.x);
            // spin shrinks from 1.6× to 1× over the first 0.12 s. fade drops to 0 over the last
            // 0.35 s; at age 1.0 it is 0.3/0.35 ≈ 0.86. throb varies the width between 0.8 and
            // 1.0.
            float spin = age < 0.12f ? Mathf.Lerp(1.6f, 1f, age / 0.12f) : 1f;
            float fade = Mathf.Clamp01((Life - age) / 0.35f);
            float throb = 0.9f + 0.1f * Mathf.Sin(age * 18f);

            ring.transform.position = at;
            // The small y scale flattens the ring into an ellipse lying on the floor.
            ring.transform.localScale = new Vector3(size * spin * throb, size * 0.38f * spin, 1f);
            ring.color = new Color(GrappleArm.Gold.r, GrappleArm.Gold.g, GrappleArm.Gold.b, fade);
            inner.transform.position = at;
            inner.transform.localScale = new Vector3(size * 0.9f * spin, size * 0.3f * spin, 1f);
            inner.color = new Color(1f, 0.75f, 0.2f, 0.2f * fade);
        }
    }

    /// <summary>Shared "grapple-marked" table. The hook thrower's damage is ×bonus while marked.</summary>
    internal static class GrappleMark
    {
        /// <summary>
        /// Victim id to (owner id, expiry time).
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<int, System.Collections.Generic.KeyValuePair<int, float>> marks =
            new System.Collections.Generic.Dictionary<int, System.Collections.Generic.KeyValuePair<int, float>>();
        /// <summary>
        /// Ensures the reset handler that clears marks is added only once.
        /// </summary>
        private static bool hooked;

        public static void Mark(Player victim, Player owner)
        {
            if (!hooked)
            {
                hooked = true;
                ZenCleanup.OnReset += () => marks.Clear();
            }
            // A new mark replaces any earlier one, with a new owner and a fresh 5-second expiry.
            marks[victim.playerID] = new System.Collections.Generic.KeyValuePair<int, float>(owner.playerID, Time.time + 5f);
        }

        /// <summary>The marked player's own owner gets the ×bonus; strangers see no bonus.</summary>
        public static float Mult(Player victim, Player attacker)
        {
            if (victim == null || attacker == null) return 1f;
            System.Collections.Generic.KeyValuePair<int, float> m;
            if (!marks.TryGetValue(victim.playerID, out m)) return 1f;
            // Expired marks are removed lazily, when next read.
            if (Time.time > m.Value) { marks.Remove(victim.playerID); return 1f; }
            return m.Key == attacker.playerID ? 1.2f : 1f;  // ×1.2 — the thrower earned it, not a stranger riding it
        }
    }

        /// <summary>Grapple-marked enemies take +20% damage from whoever threw the hook.</summary>
        [HarmonyPatch(typeof(HealthHandler), "DoDamage", new System.Type[] { typeof(Vector2), typeof(Vector2), typeof(Color), typeof(GameObject), typeof(Player), typeof(bool), typeof(bool), typeof(bool) })]
        internal static class GrappleMarkDamagePatch
        {
            // Runs before DoDamage and scales the damage vector by reference. The victim is the
            // Player on the damaged HealthHandler.
            static void Prefix(HealthHandler __instance, ref Vector2 damage, Player damagingPlayer)
            {
                if (damagingPlayer == null) return;
                // Returns 1 when that HealthHandler has no Player, so the damage is left
                // untouched.
                float m = GrappleMark.Mult(__instance.GetComponent<Player>(), damagingPlayer);
                if (m != 1f) damage = damage * m;
            }
        }

    /// <summary>Gold sparks, lightning whips, wall-bounce clanks.</summary>
    internal static class GrappleFx
    {
        /// <summary>The launch snap: a gold shock, wisps, sparks and a whip.</summary>
        public static void Launch(Vector2 at, Vector2 dir)
        {
            ZenFx.Burst(at + dir * 0.6f, new Color(1f, 0.7f, 0.3f, 0.9f), 0.3f, 1.3f, 0.15f);
            ZenFx.Puff(at + dir * 0.6f, GrappleArm.Fire, 7, 7f, 0.1f, 0.3f);
            for (int i = 0; i < 4; i++) Spark(at + dir * 0.6f, Rotate(dir, Random.Range(-35f, 35f)), Random.Range(0.6f, 1.2f));
            ZenAudio.Play("Sfx_Whip.wav", 0.09f, 0.75f);
            ZenAudio.Play("Sfx_SpinRev.wav", 0.04f, 1.5f);
        }

        /// <summary>The rod streaming toward the target, leaving an ember trail.</summary>
        public static void Thrust(Vector2 hand, Vector2 dir)
        {
            // The ember trail starts 0.75 behind the hand, opposite the travel direction.
            Vector2 tail = hand - dir * 0.75f;
            ZenFx.Puff(tail, new Color(1f, Random.Range(0.45f, 0.8f), 0.15f, 0.9f), 1, 1.25f, Random.Range(0.12f, 0.2f), 0.09f);
            if (Random.value < 0.35f) Spark(tail, Rotate(-dir, Random.Range(-30f, 30f)), Random.Range(0.15f, 0.35f));
        }

        /// The catch: a bright core ring, a wide gold wave, gold puffs, a shower of bolts
        /// toward and away from the owner, and the clank and whip sounds.
        public static void GrabFlash(Vector2 at, Vector2 toOwner, bool enemy)
        {
            ZenFx.Burst(at, new Color(1f, 0.95f, 0.7f, 1f), 0.4f, 2.6f, 0.18f);      // bright core ring
            ZenFx.Burst(at, new Color(1f, 0.72f, 0.2f, 0.75f), 0.6f, 3.6f, 0.32f);   // wide gold wave
            ZenFx.Puff(at, GrappleArm.Gold, 12, 9f, 0.12f, 0.45f);
            // Falls back to straight up when the owner is too close for a usable direction.
            Vector2 homeDir = toOwner.sqrMagnitude > 0.01f ? toOwner.normalized : Vector2.up;
            for (int i = 0; i < 8; i++)
                Spark(at, Rotate(homeDir, Random.Range(-70f, 70f) + (i % 2 == 0 ? 180f : 0f)), Random.Range(0.8f, 1.8f));
            ZenAudio.Play("Sfx_Clank.wav", 0.1f, 0.85f);
            if (enemy) ZenAudio.Play("Sfx_FalconHit.wav", 0.05f, 1.25f);
            ZenAudio.Play("Sfx_Whip.wav", 0.07f, 1.35f);
        }

        /// Lightning bounce sparks off a wall/floor — bolts and a flash.
        public static void WallSparks(Vector2 at, Vector2 normal)
        {
            // A near-zero normal falls back to up, so the sparks still have a direction.
            if (normal.sqrMagnitude < 0.01f) normal = Vector2.up;
            ZenFx.Burst(at, new Color(1f, 0.75f, 0.35f, 0.8f), 0.25f, 1.1f, 0.12f);
            for (int i = 0; i < 6; i++) Spark(at, Rotate(normal, Random.Range(-70f, 70f)), Random.Range(0.5f, 1.1f));
            ZenAudio.Play("Sfx_Clank.wav", 0.06f, 1.2f);
        }

        /// A jagged gold lightning bolt.
        public static void Spark(Vector2 at, Vector2 dir, float len)
        {
            Color c = Random.value < 0.5f ? new Color(1f, 0.85f, 0.4f, 1f) : new Color(1f, 0.55f, 0.15f, 1f);
            // Each bolt starts a little way out from the point, not exactly on it.
            Vector2 b = at + dir * Random.Range(0.1f, 0.4f);
            FxLines.Bolt(b, b + dir * len, c, Random.Range(0.04f, 0.08f), Random.Range(0.1f, 0.2f), 0f, 2);
        }

        /// <summary>
        /// Counter-clockwise rotation by degrees. Example: (1,0) rotated by 90 gives (0,1).
        /// </summary>
        public static Vector2 Rotate(Vector2 v, float degrees)
        {
            float a = degrees * Mathf.Deg2Rad;
            float cs = Mathf.Cos(a), sn = Mathf.Sin(a);
            return new Vector2(v.x * cs - v.y * sn, v.x * sn + v.y * cs);
        }
    }
}
