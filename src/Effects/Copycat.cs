/*
 * Makes a shooter's bullets bind an enemy's movement to the shooter's for Duration seconds.
 * CopycatRound attaches a CopycatHit to each bullet. On the shooter's client, a hit on an
 * unblocked, non-immune enemy sends RPCA_Hit. RPCA_Hit records the victim-to-leader pair in leader
 * and starts the Copycat trick and the Copying curse. Copying looks up its leader in that table,
 * estimates the leader's velocity from position each Tick, and turns it into a walk direction and
 * jump flags. A GeneralInput postfix then overwrites the victim's input with those flags, on the
 * victim's own client.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // COPYCAT --- shoot a player and they copy your movement

    public static class Copycat
    {
        public const float Duration = 3f;
        /// <summary>
        /// Passed to Tricks.Start together with Duration for the per-victim trick.
        /// </summary>
        public const float Lockout = 2f;

        /// <summary>
        /// Victim id to shooter id. A newer hit on the same victim overwrites the entry; nothing
        /// here removes entries.
        /// </summary>
        internal static readonly Dictionary<int, int> leader = new Dictionary<int, int>();
        internal static readonly UnityEngine.Color Col = new UnityEngine.Color(0.98f, 0.45f, 0.78f, 1f);

        [UnboundRPC]
        internal static void RPCA_Hit(int victimId, int shooterId)
        {
            var victim = ZenUtil.GetPlayer(victimId);
            // The hit is dropped if the victim is missing or inactive, or the shooter can't be
            // resolved on this client.
            if (victim == null || !ZenUtil.IsActive(victim) || ZenUtil.GetPlayer(shooterId) == null) return;
            leader[victimId] = shooterId;
            Tricks.Start("Copycat", victimId, Duration, Lockout);
            Curse.Give<Copying>(victim, Duration);
            ZenAudio.Play("Sfx_Boing.wav", 0.06f, 1.6f);
        }
    }

    public class CopycatRound : BulletMod
    {
        protected override void OnBulletStart()
        {
            var hit = bullet.GetComponentInChildren<ProjectileHit>();
            if (hit == null) return;
            // The component rides on the bullet and is added to the hit's effect list, so it runs
            // alongside the bullet's other hit effects.
            CopycatHit copy = bullet.AddComponent<CopycatHit>();
            copy.shooter = shooter;
            if (hit.effects != null) hit.effects.Add(copy);
        }
    }

    public class CopycatHit : RayHitEffect
    {
        public Player shooter;
        private int lastFrame = -1;

        public override HasToReturn DoHitEffect(HitInfo hit)
        {
            // Limits the check to once per frame per bullet, so several hit callbacks in one frame
            // send at most one RPC.
            if (lastFrame == Time.frameCount) return HasToReturn.canContinue;
            lastFrame = Time.frameCount;
            // Only the shooter's own client judges the hit and sends the RPC.
            if (hit == null || hit.transform == null || shooter == null || !ZenUtil.IsMine(shooter)) return HasToReturn.canContinue;

            var player = hit.transform.GetComponentInParent<Player>();
            // Every path returns canContinue, so the bullet's normal hit handling always goes on.
            if (player == null || player == shooter || player.teamID == shooter.teamID || !ZenUtil.IsActive(player)) return HasToReturn.canContinue;
            // blocked shots do nothing
            if (player.data.block != null && player.data.block.IsBlocking()) return HasToReturn.canContinue;
            // lockout, per victim
            if (Tricks.Immune("Copycat", player.playerID)) return HasToReturn.canContinue;

            NetworkingManager.RPC(typeof(Copycat), nameof(Copycat.RPCA_Hit), player.playerID, shooter.playerID);
            return HasToReturn.canContinue;
        }
    }

    /// <summary>
    /// The victim's input follows the shooter's movement for the curse's duration. MOVEMENT ONLY ---
    /// walking and jumping, read from the leader's body.
    /// </summary>
    public class Copying : Curse
    {
        /// <summary>
        /// Resolved once in Begin. If the table has no entry for the victim, leadId stays 0.
        /// </summary>
        private Player lead;
        private Vector2 lastPos, vel;
        private bool hasLast, wasRising;

        // the faked input, read by the GeneralInput patch below
        internal int moveDir;
        /// <summary>
        /// jumpQueued is a one-shot press that the input patch clears after use. jumpHeld mirrors
        /// whether the leader is still rising.
        /// </summary>
        internal bool jumpQueued, jumpHeld;

        // the two threads binding the victim to their leader
        private LineRenderer[] strings;

        protected override void Begin()
        {
            int leadId;
            Copycat.leader.TryGetValue(p.playerID, out leadId);
            lead = ZenUtil.GetPlayer(leadId);
            // Registered so the input patch can find the live curse. A newer Copying for the same
            // victim replaces this entry.
            byVictim[p.playerID] = this;

            // a magenta burst, and two threads tying the victim to their leader
            ZenFx.Burst(p.transform.position, new UnityEngine.Color(Copycat.Col.r, Copycat.Col.g, Copycat.Col.b, 0.6f), 0.4f, 2.6f, 0.25f);
            strings = new LineRenderer[2];
            for (int i = 0; i < 2; i++)
            {
                strings[i] = Curse.Line(transform, new Color(Copycat.Col.r, Copycat.Col.g, Copycat.Col.b, 0.75f), new Color(1f, 0.85f, 0.95f, 0.35f), 0.05f, 13);
                strings[i].positionCount = 12;
            }
        }

        protected override void Finish()
        {
            if (p == null) return;
            Copying mine;
            // Removes the entry only if it still points at this instance, so a newer curse on the
            // same victim stays registered.
            if (byVictim.TryGetValue(p.playerID, out mine) && mine == this) byVictim.Remove(p.playerID);
            Tricks.End("Copycat", p.playerID);
        }

        private static readonly Dictionary<int, Copying> byVictim = new Dictionary<int, Copying>();

        internal static Copying For(int victimId)
        {
            Copying c;
            return byVictim.TryGetValue(victimId, out c) && c != null ? c : null;
        }

        protected override void Tick()
        {
            // With no active leader, the victim stands still and releases jump. An already queued
            // jump is left for the patch to consume.
            if (lead == null || !ZenUtil.IsActive(lead))
            {
                moveDir = 0;
                jumpHeld = false;
                return;
            }

            // read the lead's movement from their body: walk = velocity sign, jump = rising edge
            Vector2 lp = lead.transform.position;
            // The 0.0001 floor avoids a divide by zero on a zero-length frame.
            float dt = Mathf.Max(0.0001f, Time.deltaTime);
            // Each frame blends half the old velocity with half the new sample. Example: vel.x=0
            // and a 4 u/s sample give 2; another 4 gives 3.
            if (hasLast) vel = Vector2.Lerp(vel, (lp - lastPos) / dt, 0.5f);
            lastPos = lp;
            hasLast = true;

            // A ±1.5 dead zone keeps small drift from registering as walking.
            moveDir = vel.x > 1.5f ? 1 : (vel.x < -1.5f ? -1 : 0);
            // A jump is queued only on the rising edge, when vel.y passes 5 after a frame at or
            // under 2. The gap between the two thresholds stops one jump from queuing twice.
            if (vel.y > 5f && !wasRising) jumpQueued = true;       // a jump the frame it starts
            wasRising = vel.y > 2f;
            jumpHeld = vel.y > 1f;

            // the two threads, from the leader back to the victim's body
            Vector2 a = lp + Vector2.up * 0.6f;
            Vector2 b = (Vector2)p.transform.position + Vector2.up * 0.7f;
            // Each thread has 12 points, starting 0.27 to the side at the leader and 0.45 at the
            // victim. It sags up to 0.8 in the middle and wiggles by 0.12. Both offsets scale with
            // sin(q·π), so the ends stay pinned.
            for (int t = 0; t < 2; t++)
            {
                Vector2 side = new Vector2(t == 0 ? -0.45f : 0.45f, 0f);
                for (int i = 0; i < 12; i++)
                {
                    float q = i / 11f;
                    Vector2 s = Vector2.Lerp(a + side * 0.6f, b + side, q);
                    s += Vector2.down * Mathf.Sin(q * Mathf.PI) * 0.8f;
                    s += Vector2.up * Mathf.Sin((age * 9f) + q * 8f + t * 2f) * 0.12f * Mathf.Sin(q * Mathf.PI);
                    strings[t].SetPosition(i, s);
                }
            }
            if (Random.value < 0.25f)
                ZenFx.Puff((Vector2)p.transform.position + Random.insideUnitCircle * 0.6f,
                           new Color(Copycat.Col.r, Copycat.Col.g, Copycat.Col.b, 0.7f), 1, 0.8f, 0.1f, 0.4f);
        }
    }

    // feed the victim the lead's INPUT so movement and jumping play the part
    [HarmonyPatch(typeof(GeneralInput), "Update")]
    internal static class CopycatInputPatch
    {
        private static void Postfix(GeneralInput __instance)
        {
            // Cheap early exit while no trick is running at all.
            if (!Tricks.Any) return;
            var data = __instance.GetComponent<CharacterData>();
            // Only the victim's own client rewrites its input.
            if (data == null || data.player == null || !ZenUtil.IsMine(data.player)) return;
            int vid = data.player.playerID;
            if (!Tricks.Active("Copycat", vid)) return;
            Copying c = Copying.For(vid);
            if (c == null) return;

            // Replaces only the horizontal direction and keeps the vertical component the game
            // already computed.
            __instance.direction = new UnityEngine.Vector3(c.moveDir, __instance.direction.y, 0f);
            __instance.jumpWasPressed = c.jumpQueued;
            __instance.jumpIsPressed = c.jumpHeld || c.jumpQueued;
            // Consumed here, so a queued jump counts as freshly pressed for a single input update.
            c.jumpQueued = false;
        }
    }
}
