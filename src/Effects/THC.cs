/*
 * Bullets carrying ThcRound get a ThcHit effect; when a bullet lands, the shooter's device sends
 * one RPC. On every client, RPCA_Hit records an expiry time in Thc.until and gives the victim the
 * Stoned curse. Stoned slows movement and removes the until entry when it ends. ThcInputPatch runs
 * after GeneralInput.Update on the victim's own device and, while Thc.High holds, replays that
 * player's inputs Thc.Delay seconds late. Thc.until is the state all three parts share.
 */
using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // THC-Laced Bullets: hits give the target 0.5s of input lag for 3s, plus a movement slow.
    // Rounds carry a RayHitEffect so their hits register; the victim's inputs are delayed through a queue of frames.
    public class ThcRound : BulletMod
    {
        /// <summary>
        /// An existing ThcHit is reused, and the Contains check below keeps the same effect from
        /// being added to the hit list twice.
        /// </summary>
        protected override void OnBulletStart()
        {
            var hit = bullet.GetComponentInChildren<ProjectileHit>();
            if (hit == null) return;
            var effect = bullet.GetComponent<ThcHit>() ?? bullet.AddComponent<ThcHit>();
            effect.shooter = shooter;
            if (hit.effects != null && !hit.effects.Contains(effect)) hit.effects.Add(effect);
        }
    }

    public class ThcHit : RayHitEffect
    {
        public Player shooter;
        private int lastFrame = -1;

        public override HasToReturn DoHitEffect(HitInfo hit)
        {
            // Repeat calls in the same frame return early, so one bullet hit sends at most one RPC
            // from this component.
            if (lastFrame == Time.frameCount) return HasToReturn.canContinue;
            lastFrame = Time.frameCount;
            // Only the shooter's own device goes on, so the hit is broadcast once and not once per
            // client.
            if (hit == null || hit.transform == null || shooter == null || !ZenUtil.IsMine(shooter)) return HasToReturn.canContinue;
            var v = hit.transform.GetComponentInParent<Player>();
            // Teammates and inactive players are skipped; the hit still continues normally.
            if (v == null || v.teamID == shooter.teamID || !ZenUtil.IsActive(v)) return HasToReturn.canContinue;
            NetworkingManager.RPC(typeof(Thc), nameof(Thc.RPCA_Hit), v.playerID);
            return HasToReturn.canContinue;
        }
    }

    public static class Thc
    {
        // === TUNING ===
        public const float Duration = 3f;
        public const float Delay = 0.5f;   // seconds of input lag
        public const float Slow = 0.7f;    // movement speed multiplier while Stoned

        internal static readonly Color Haze = new Color(0.55f, 0.75f, 0.45f, 1f);
        /// <summary>
        /// Maps playerID to a local Time.time expiry. Each client fills it in its own RPCA_Hit
        /// call.
        /// </summary>
        internal static readonly Dictionary<int, float> until = new Dictionary<int, float>();
        /// <summary>
        /// Returns false both when there is no entry and when the entry has expired.
        /// </summary>
        internal static bool High(int id) => until.TryGetValue(id, out var t) && Time.time < t;

        [UnboundRPC]
        internal static void RPCA_Hit(int victimId)
        {
            var v = ZenUtil.GetPlayer(victimId);
            if (v == null || !ZenUtil.IsActive(v)) return;
            // A new hit overwrites the expiry, resetting it to 3s from now rather than adding
            // time.
            until[victimId] = Time.time + Duration;
            Curse.Give<Stoned>(v, Duration);
            ZenFx.Puff(v.transform.position, Haze, 8, 2f, 0.18f, 0.8f);
        }
    }

    // Stoned: slowed movement while high, with faint haze drifting up from the player.
    public class Stoned : Curse
    {
        private bool slowed;

        protected override void Begin()
        {
            // Immune players are not slowed, and slowed stays false so Finish does not divide
            // their speed.
            if (Immunity.Immune(p)) return;
            // The multiplier is undone in Finish by division: a speed of 10 becomes 7, and 7 / 0.7
            // gives 10 again.
            p.data.stats.movementSpeed *= Thc.Slow;
            slowed = true;
        }

        protected override void Finish()
        {
            if (slowed && p != null) p.data.stats.movementSpeed /= Thc.Slow;
            slowed = false;
            // Removing the entry ends High for this player, and the input patch then drops their
            // buffer.
            if (p != null) Thc.until.Remove(p.playerID);
        }

        protected override void Tick()
        {
            // About 18% of ticks spawn one haze puff, placed above the player's head and scaled to
            // their size.
            if (Random.value > 0.18f) return;
            float scale = Mathf.Max(0.7f, p.transform.localScale.x);
            var at = (Vector2)p.transform.position + new Vector2(Random.Range(-0.4f, 0.4f) * scale, Random.Range(0.6f, 1.3f) * scale);
            ZenFx.Puff(at, new Color(Thc.Haze.r, Thc.Haze.g, Thc.Haze.b, 0.45f), 1, 0.35f, Random.Range(0.18f, 0.3f), 1.1f);
        }
    }

    // === INPUT DELAY: buffer this player's inputs for Thc.Delay seconds while High (shooting, jump, shield) ===
    [HarmonyPatch(typeof(GeneralInput), "Update")]
    internal static class ThcInputPatch
    {
        private struct Frame { public float t; public bool shootWas, shootIs, shootRel, jumpWas, jumpIs, shieldWas; }
        private class Buffer { public bool shootIs, jumpIs; public readonly Queue<Frame> frames = new Queue<Frame>(); }
        private static readonly Dictionary<int, Buffer> buffers = new Dictionary<int, Buffer>();

        private static void Postfix(GeneralInput __instance)
        {
            // Quick exit when nobody is high and no buffers are left.
            if (Thc.until.Count == 0 && buffers.Count == 0) return;
            var cd = __instance.GetComponent<CharacterData>();
            if (cd == null || cd.player == null) return;
            int id = cd.player.playerID;
            // Delay applies only on the victim's own device. When it ends, the buffer is
            // discarded, so frames still queued are dropped, not replayed.
            if (!Thc.High(id) || !ZenUtil.IsMine(cd.player)) { buffers.Remove(id); return; }

            if (!buffers.TryGetValue(id, out var b)) buffers[id] = b = new Buffer();
            b.frames.Enqueue(new Frame { t = Time.time, shootWas = __instance.shootWasPressed, shootIs = __instance.shootIsPressed, shootRel = __instance.shootWasReleased, jumpWas = __instance.jumpWasPressed, jumpIs = __instance.jumpIsPressed, shieldWas = __instance.shieldWasPressed });

            // Frames at least Delay old are released. Press and release edges are OR-ed so none is
            // lost; held states take the newest released frame. Example: at time 10.2 the cut is
            // 9.7, so frames at 9.65 and 9.69 are released and a frame at 9.75 waits.
            bool shootWas = false, shootRel = false, jumpWas = false, shieldWas = false;
            float cut = Time.time - Thc.Delay;
            while (b.frames.Count > 0 && b.frames.Peek().t <= cut)
            {
                var f = b.frames.Dequeue();
                shootWas |= f.shootWas; shootRel |= f.shootRel; jumpWas |= f.jumpWas; shieldWas |= f.shieldWas;
                b.shootIs = f.shootIs; b.jumpIs = f.jumpIs;
            }
            // For the first 0.5s no frame is old enough, so every edge is false and the held
            // states keep a new Buffer's false values: the player has no input.
            __instance.shootWasPressed = shootWas;
            __instance.shootIsPressed = b.shootIs;
            __instance.shootWasReleased = shootRel;
            __instance.jumpWasPressed = jumpWas;
            __instance.jumpIsPressed = b.jumpIs;
            __instance.shieldWasPressed = shieldWas;
        }
    }
}
