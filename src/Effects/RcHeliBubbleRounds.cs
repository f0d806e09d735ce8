/*
 * Holds two bullet modifiers and their shared helpers. RcHeliRound makes a bullet a gravity-free
 * helicopter. The shooter's client steers it towards the cursor or stick direction at constant
 * speed, and every client draws the body and rotor from the bullet's velocity. BubbleRound swaps
 * the bullet's look for a pulsing bubble and records its path for follower bubbles. It also hooks
 * BubbleHit into the bullet's hit effects, so an enemy it strikes is launched upward through an
 * RPC. RoundUtil supplies the turn-limited rotation, the jump speed used for that launch, and the
 * sync switch the heli sets on its owner's client.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using BepInEx;
using UnityEngine;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.Utils.UI;
using UnboundLib.Networking;
using EvtaLix.Cards;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // helpers shared by the bullet mods below
    internal static class RoundUtil
    {
        private static Type syncType;
        /// <summary>
        /// Makes the type lookup run once, even when it finds nothing.
        /// </summary>
        private static bool looked;

        internal static void SyncFromOwner(GameObject bullet)
        {
            if (!looked)
            {
                looked = true;
                syncType = typeof(Gun).Assembly.GetType("Photon.Pun.SyncProjectile");
            }
            if (syncType == null || bullet == null) return;
            // Sets active on every such component in the bullet, inactive children included; a
            // failure on one component is ignored.
            foreach (Component c in bullet.GetComponentsInChildren(syncType, true))
            {
                try { Traverse.Create(c).Field("active").SetValue(true); } catch { }
            }
        }

        /// <summary>
        /// Turns from towards to by at most maxRadians, the shorter way round, keeping from's
        /// length: from (2, 0) towards (0, 1) with max 0.1 gives length 2 at 0.1 radians.
        /// </summary>
        internal static Vector2 Rotate(Vector2 from, Vector2 to, float maxRadians)
        {
            float a = Mathf.Atan2(from.y, from.x);
            float b = Mathf.Atan2(to.y, to.x);
            float da = Mathf.DeltaAngle(a * Mathf.Rad2Deg, b * Mathf.Rad2Deg) * Mathf.Deg2Rad;
            a += Mathf.Clamp(da, -maxRadians, maxRadians);
            return new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * from.magnitude;
        }

        internal static float JumpSpeed(Player p)
        {
            float jump = 0f;
            try
            {
                if (p.data.jump != null) jump = 0.01f * p.data.jump.upForce * p.data.stats.jump;
            }
            catch { }
            // A result of 3 or less, or a failed read, falls back to 22.
            return jump > 3f ? jump : 22f;
        }
    }

    public class RcHeliRound : BulletMod
    {
        public const float TurnRate = 5f;
        public const float Size = 1.375f;   // 22px at 16px per unit

        private Transform body;
        private Transform rotor;

        protected override void OnBulletStart()
        {
            move.gravity = 0f;
            SpriteRenderer s = ZenSprites.MakeSprite("Zen_RcHeli", ZenSprites.Load("Spr_RcHeli.png", Size), bullet.transform.position, Color.white, 15);
            body = s.transform;
            body.SetParent(transform, true);
            SpriteRenderer rr = ZenSprites.MakeSprite("Zen_RcRotor", ZenSprites.Load("Spr_RcRotor.png", 1.30625f), bullet.transform.position, Color.white, 16);
            rotor = rr.transform;
            rotor.SetParent(body, true);
            HideDefaultVisuals(body);
            // Only the shooter's client turns on the sync.
            if (ZenUtil.IsMine(shooter)) RoundUtil.SyncFromOwner(bullet);
        }

        protected override void OnBulletUpdate()
        {
            Vector2 vel = move.velocity;
            if (ZenUtil.IsMine(shooter))
            {
                Vector2 from = bullet.transform.position;
                // mouse players steer towards the cursor, pad players along their aim direction
                Vector2 want = ZenUtil.UsesMouse(shooter) ? ZenUtil.AimPoint(shooter) - from : ZenUtil.AimDirection(shooter);
                // Steering needs the wanted vector to be longer than 0.2. A bullet slower than 1
                // is first relaunched along it; turning is then capped at TurnRate (5 rad/s) and
                // speed is held at startSpeed.
                if (want.sqrMagnitude > 0.04f)
                {
                    if (vel.sqrMagnitude < 1f) vel = want.normalized * startSpeed;
                    vel = RoundUtil.Rotate(vel, want, TurnRate * Time.deltaTime).normalized * startSpeed;
                    move.velocity = vel;
                }
            }
            // On other clients the velocity is only read, to draw the body.
            if (body == null) return;
            body.position = bullet.transform.position;
            bool left = vel.x < 0f;
            // Pitch is the climb angle regardless of left or right, clamped to ±35 degrees, and
            // mirrored with the sprite when flying left.
            float pitch = Mathf.Clamp(Mathf.Atan2(vel.y, Mathf.Abs(vel.x)) * Mathf.Rad2Deg, -35f, 35f);
            body.rotation = Quaternion.Euler(0f, 0f, left ? -pitch : pitch);
            body.localScale = new Vector3(left ? -1f : 1f, 1f, 1f);
            if (rotor != null)
            {
                // The rotor sits 0.45375 along the body's up axis, and its x scale swings between
                // 0.1 and 1.0.
                rotor.position = body.position + body.up * 0.45375f;
                // squash the blades back and forth so they look like they spin
                rotor.localScale = new Vector3(Mathf.Abs(Mathf.Sin(age * 45f)) * 0.9f + 0.1f, 1f, 1f);
            }
        }
    }

    public class BubbleRound : BulletMod
    {
        public const int Extra = 2;
        public const float Gap = 0.08f;
        public const float Size = 0.7f;
        internal static readonly Color Tint = new Color(0.55f, 0.75f, 0.85f, 0.85f);

        private readonly List<KeyValuePair<float, Vector2>> path = new List<KeyValuePair<float, Vector2>>();
        private readonly List<BubbleFollower> followers = new List<BubbleFollower>();
        private Transform look;

        protected override void OnBulletStart()
        {
            SpriteRenderer s = ZenSprites.MakeSprite("Zen_Bubble", ZenSprites.Load("Spr_Bubble.png", Size), bullet.transform.position, Color.white, 15);
            look = s.transform;
            look.SetParent(transform, true);
            HideDefaultVisuals(look);

            ProjectileHit lead = bullet.GetComponentInChildren<ProjectileHit>();
            // Followers get the lead's damage, or ZenUtil.BulletDamage(shooter) when the lead has
            // no ProjectileHit.
            float dmg = lead != null ? lead.damage : ZenUtil.BulletDamage(shooter);
            if (lead != null)
            {
                // Reuses a BubbleHit already on the bullet and adds it to effects only once.
                BubbleHit hit = bullet.GetComponent<BubbleHit>() ?? bullet.AddComponent<BubbleHit>();
                hit.shooter = shooter;
                if (lead.effects != null && !lead.effects.Contains(hit)) lead.effects.Add(hit);
            }

            // The path starts as (0, start position) and gains (age, position) each update. Each
            // follower receives this same list and Gap × i: 0.08 and 0.16 for the two followers.
            path.Add(new KeyValuePair<float, Vector2>(0f, bullet.transform.position));
            for (int i = 1; i <= Extra; i++)
            {
                SpriteRenderer r = ZenSprites.MakeSprite("Zen_BubbleFollower", ZenSprites.Load("Spr_Bubble.png", Size), bullet.transform.position, Color.white, 15);
                BubbleFollower f = r.gameObject.AddComponent<BubbleFollower>();
                f.Init(shooter, path, Gap * i, dmg, r);
                followers.Add(f);
            }
        }

        protected override void OnBulletUpdate()
        {
            path.Add(new KeyValuePair<float, Vector2>(age, bullet.transform.position));
            if (look != null)
            {
                look.position = bullet.transform.position;
                // Pulse swings from 0.92 to 1.08, and the y scale is 2 - pulse, so the bubble
                // widens as it flattens.
                float pulse = 1f + Mathf.Sin(age * 25f) * Gap;
                look.localScale = new Vector3(pulse, 2f - pulse, 1f);
            }
        }

        private void OnDestroy()
        {
            if (bullet != null || look != null) ZenFx.Puff(transform.position, Tint, 5, 3f, Gap, 0.3f);
            // Each remaining follower is told through SourceDone that the lead is gone.
            foreach (BubbleFollower f in followers) if (f != null) f.SourceDone();
        }

        // pop: the struck player is launched upwards at twice their jump speed

        internal static void Pop(Player shooter, Player victim)
        {
            // Only the victim's id is broadcast.
            NetworkingManager.RPC(typeof(BubbleRound), nameof(RPCA_Pop), victim.playerID);
        }

        [UnboundRPC]
        private static void RPCA_Pop(int victimId)
        {
            Player v = ZenUtil.GetPlayer(victimId);
            if (v == null) return;
            ZenFx.Burst(v.transform.position, Tint, 0.4f, 2.2f, 0.25f);
            ZenFx.Puff(v.transform.position, Tint, 8, 4f, 0.1f, 0.4f);
            ZenAudio.Play("Sfx_Pop.wav", 0.3f, UnityEngine.Random.Range(1.2f, 1.4f));
            // Every client shows the pop, but only the victim's own client changes velocity. A
            // victim falling at -5 with the fallback jump speed 22 leaves at 0 + 44.
            if (!ZenUtil.IsMine(v)) return;
            Traverse t = Traverse.Create(v.data.playerVel).Field("velocity");
            Vector2 vel = t.GetValue<Vector2>();
            vel.y = Mathf.Max(vel.y, 0f) + RoundUtil.JumpSpeed(v) * 2f;
            t.SetValue(vel);
        }
    }

    // Hit effect on the lead bubble: an enemy it strikes gets popped, at most once per frame.
    public class BubbleHit : RayHitEffect
    {
        /// <summary>
        /// Set by BubbleRound; a hit with no shooter does nothing.
        /// </summary>
        public Player shooter;
        private int lastFrame = -1;

        public override HasToReturn DoHitEffect(HitInfo hit)
        {
            // The frame guard is checked first, so a second hit in the same frame is ignored even
            // if the first caused no pop.
            if (lastFrame == Time.frameCount) return HasToReturn.canContinue;
            lastFrame = Time.frameCount;
            // Only the shooter's client sends the pop, and only for an active enemy; every path
            // returns canContinue.
            if (hit == null || hit.transform == null || shooter == null || !ZenUtil.IsMine(shooter)) return HasToReturn.canContinue;
            Player victim = hit.transform.GetComponentInParent<Player>();
            if (victim == null || victim.teamID == shooter.teamID || !ZenUtil.IsActive(victim)) return HasToReturn.canContinue;
            BubbleRound.Pop(shooter, victim);
            return HasToReturn.canContinue;
        }
    }
}
