/*
 * Implements a two-press key ability. The first press sends RPCA_Hand, so every client spawns a
 * FlickHand at the owner's aim point, and that press reports no activation. While the hand is out,
 * the owner's Update snaps the local hand to the cursor and sends the position to the other
 * clients every SyncRate seconds. After HandLife seconds it retracts the hand and starts the
 * cooldown. A second press with the nearest enemy within Reach of the aim point sends RPCA_Flick,
 * which animates the hand everywhere and applies the knockback on the victim's own client. handOut
 * is set on the owner's client, while hand is each client's reference to its sprite, set and
 * cleared by the RPCs.
 */
using System;
using System.Linq;
using HarmonyLib;
using ModdingUtils.Extensions;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // A big phantom hand on the key: one press brings it out at the cursor on every
    // client; the next press flicks the nearest enemy within reach of the hand,
    // knocking them away from it.
    public class Flick : KeyAbility
    {
        public const float CooldownSeconds = 10f;
        /// <summary>
        /// Distance in world units from the aim point to the target's position; FlickHand uses the
        /// same value for its in-reach look.
        /// </summary>
        public const float Reach = 5f;
        public const float KnockSpeed = 740f;
        public const float KnockUp = 90f;
        public const float HandLife = 6f;
        public const float HandSize = 2.6f;
        /// <summary>
        /// Seconds between cursor updates to other clients, about 12.5 per second.
        /// </summary>
        public const float SyncRate = 0.08f;

        private FlickHand hand;
        private float handAge;
        private float syncTimer;
        private bool handOut;

        protected override KeyCode Key => Plugin.FlickKey.Value;
        protected override float BaseCooldown => CooldownSeconds;
        protected override Color PipColor => new Color(0.85f, 0.6f, 0.45f, 1f);

        protected override bool IgnoresCooldown()
        {
            return handOut;
        }

        protected override bool OnActivateOwner()
        {
            // Read once per press; the hand spawn, the target search and the flick origin all use
            // this point.
            var at = ZenUtil.AimPoint(player);
            if (!handOut)
            {
                handOut = true;
                handAge = 0f;
                NetworkingManager.RPC(typeof(Flick), nameof(RPCA_Hand), player.playerID, true, at.x, at.y);
                return false; // start channel is free
            }

            // The search covers any distance, so the Reach test here is what limits the flick.
            // With nobody close, the press is refused and the hand stays out until timeout.
            var target = TargetNear(player, at);
            if (target == null || Vector2.Distance(at, target.transform.position) > Reach)
            {
                return false; // nobody in reach — keep the hand out
            }
            var d = (Vector2)target.transform.position - at;
            // A target within 0.1 units of the aim point gets a straight-up direction instead of
            // an unstable normal.
            var dir = d.sqrMagnitude > 0.01f ? d.normalized : Vector2.up;
            handOut = false;
            NetworkingManager.RPC(typeof(Flick), nameof(RPCA_Flick), player.playerID, target.playerID,
                at.x, at.y, dir.x, dir.y);
            // The flick path is the only one in this method that returns true.
            return true;
        }

        // The nearest enemy to the hand.
        internal static Player TargetNear(Player owner, Vector2 at)
        {
            if (owner == null)
            {
                return null;
            }
            // The huge radius makes this find the nearest enemy at any distance; callers apply
            // Reach themselves.
            return ZenUtil.Enemies(owner, at, 99999f, false).FirstOrDefault();
        }

        protected override void Update()
        {
            base.Update();
            // Only the owner's client ages the hand, syncs it and times it out; other clients just
            // follow the RPCs.
            if (player == null || !handOut || !ZenUtil.IsMine(player))
            {
                return;
            }
            handAge += Time.deltaTime;
            var at = ZenUtil.AimPoint(player);
            if (hand != null)
            {
                // The owner's own hand jumps straight to the cursor, while other clients smooth
                // toward the synced points.
                hand.SetTarget(at, true);
            }
            // Follow the cursor on everyone's client.
            syncTimer -= Time.deltaTime;
            if (syncTimer <= 0f)
            {
                syncTimer = SyncRate;
                // RPC_Others leaves out the sender, whose hand is already placed just above.
                NetworkingManager.RPC_Others(typeof(Flick), nameof(RPCA_Move), player.playerID, at.x, at.y);
            }
            // After 6 seconds without a flick, the hand is retracted on all clients and
            // cooldownLeft is set directly, since the presses so far reported no activation.
            if (handAge > HandLife)
            {
                handOut = false;
                cooldownLeft = Cooldown;
                NetworkingManager.RPC(typeof(Flick), nameof(RPCA_Hand), player.playerID, false, at.x, at.y);
            }
        }

        protected override void ResetSpawns()
        {
            // Destroys the local hand at once with no fade, and clears handOut so the next press
            // starts over.
            handOut = false;
            if (hand != null)
            {
                UnityEngine.Object.Destroy(hand.gameObject);
            }
            hand = null;
        }


        [UnboundRPC]
        private static void RPCA_Hand(int ownerId, bool show, float x, float y)
        {
            var o = ZenUtil.GetPlayer(ownerId);
            var fx = ZenUtil.GetEffect<Flick>(o);
            if (fx == null)
            {
                return;
            }
            if (!show)
            {
                // Hiding fades the old hand while the reference is dropped right away, so a later
                // show spawns a new one even if the fade is still running.
                if (fx.hand != null)
                {
                    fx.hand.PutAway();
                }
                fx.hand = null;
                return;
            }
            // A repeated show while a hand already exists does nothing.
            if (fx.hand != null)
            {
                return;
            }
            var r = ZenSprites.MakeSprite("Zen_FlickHand", ZenSprites.Load("Spr_FlickHand.png", HandSize),
                new Vector2(x, y), Color.white, 16);
            fx.hand = r.gameObject.AddComponent<FlickHand>();
            // Init sets both cursor and shown to the spawn point, so the hand does not slide in
            // from elsewhere.
            fx.hand.Init(o, r, new Vector2(x, y));
            ZenFx.Puff(new Vector2(x, y), new Color(0.8f, 0.6f, 0.45f, 0.8f), 6, 3f, 0.15f, 0.4f);
        }

        [UnboundRPC]
        private static void RPCA_Move(int ownerId, float x, float y)
        {
            var fx = ZenUtil.GetEffect<Flick>(ZenUtil.GetPlayer(ownerId));
            if (fx != null && fx.hand != null)
            {
                fx.hand.SetTarget(new Vector2(x, y), false);
            }
        }

        [UnboundRPC]
        private static void RPCA_Flick(int ownerId, int victimId, float x, float y, float dx, float dy)
        {
            var o = ZenUtil.GetPlayer(ownerId);
            var victim = ZenUtil.GetPlayer(victimId);
            var fx = ZenUtil.GetEffect<Flick>(o);
            var dir = new Vector2(dx, dy);
            // Snaps the hand to the flick point and starts its lunge. Dropping the reference
            // leaves the hand to finish its animation and destroy itself, out of reach of later
            // move or hide RPCs.
            if (fx != null && fx.hand != null)
            {
                fx.hand.SetTarget(new Vector2(x, y), true);
                fx.hand.Snap(dir);
                fx.hand = null;
            }
            if (victim == null)
            {
                return;
            }
            ZenFx.Burst(victim.transform.position, new Color(0.9f, 0.85f, 0.7f, 0.9f), 0.3f, 3.5f, 0.2f);
            ZenAudio.Play("Sfx_Pop.wav", 0.5f, 0.55f);
            // Every client shows the burst and sound, but only the victim's client changes
            // velocity; a heading of (1, 0) adds (740, 90).
            if (ZenUtil.IsMine(victim))
            {
                // Their own client owns their movement — knock there.
                ZenUtil.AddVelocity(victim, dir * KnockSpeed + Vector2.up * KnockUp);
            }
        }
    }

    // The hand at the cursor: points at the nearest enemy, shakes harder when one is
    // in reach, and at the flick lunges into the hit and fades out.
    // The owner's client drives it from the cursor; everyone else sees it too.
    public class FlickHand : MonoBehaviour
    {
        private Player owner;
        private SpriteRenderer sr;
        /// <summary>
        /// snapAge and awayAge are -1 until Snap or PutAway start them; a started snap takes
        /// priority over the fade in Update.
        /// </summary>
        private Vector2 snapDir;
        private float snapAge = -1f;
        private float awayAge = -1f;
        /// <summary>
        /// cursor is the latest target point; shown is the smoothed point the hand actually uses.
        /// </summary>
        private Vector2 cursor;
        private Vector2 shown;

        public void Init(Player o, SpriteRenderer r, Vector2 at)
        {
            owner = o;
            sr = r;
            cursor = shown = at;
            ZenCleanup.OnReset += Kill;
        }

        private void OnDestroy()
        {
            ZenCleanup.OnReset -= Kill;
        }

        private void Kill()
        {
            if (this != null)
            {
                UnityEngine.Object.Destroy(gameObject);
            }
        }

        public void SetTarget(Vector2 at, bool instant)
        {
            cursor = at;
            if (instant)
            {
                shown = at;
            }
        }

        public void Snap(Vector2 dir)
        {
            snapDir = dir;
            snapAge = 0f;
        }

        public void PutAway()
        {
            // Only the first call starts the fade; later calls don't restart it.
            if (awayAge < 0f)
            {
                awayAge = 0f;
            }
        }

        private void Update()
        {
            // The hand removes itself once its owner is gone or inactive.
            if (owner == null || !ZenUtil.IsActive(owner))
            {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }
            float dt = Time.deltaTime;
            // Closes a fraction dt*20 of the gap each frame, about a third at 60 fps; any frame of
            // 0.05 s or more jumps the full way.
            shown = Vector2.Lerp(shown, cursor, Mathf.Clamp01(dt * 20f));

            // Each client picks its own target from the smoothed position, so the pointing can
            // differ slightly from the owner's view.
            var target = Flick.TargetNear(owner, shown);
            Vector2 dir;
            if (snapAge >= 0f)
            {
                dir = snapDir;
            }
            else
            {
                dir = target != null ? ((Vector2)target.transform.position - shown).normalized : Vector2.right;
            }
            // Guards the zero direction produced when a target sits exactly on the hand.
            if (dir.sqrMagnitude < 0.01f)
            {
                dir = Vector2.right;
            }

            // Hang so the sprite's middle finger sits at the cursor.
            var off = new Vector2(0.5f, -0.2625f) * 1.69f;
            // Mirrors the offset for left-facing hands, matching the negative y-scale set at the
            // end of Update.
            if (dir.x < 0f)
            {
                off.y = -off.y;
            }
            // Rotates the offset by the aim angle. Pointing straight up, the offset (0.845, -0.44)
            // becomes (0.44, 0.845).
            float ang = Mathf.Atan2(dir.y, dir.x);
            Vector2 off2 = new Vector2(
                off.x * Mathf.Cos(ang) - off.y * Mathf.Sin(ang),
                off.x * Mathf.Sin(ang) + off.y * Mathf.Cos(ang));

            // Subtracting the rotated offset puts that point of the sprite on shown rather than
            // its pivot.
            Vector2 pos = shown - off2;
            float alpha = 1f;
            float scale = 1f;
            if (snapAge >= 0f)
            {
                snapAge += dt;
                // The lunge eases out to 1.2 units over 0.1 s. Alpha holds at 1 until 0.15 s and
                // reaches 0 at 0.45 s, when the hand is destroyed, and scale grows by 0.6 per
                // second throughout.
                float t = Mathf.Clamp01(snapAge / 0.1f);
                pos += dir * Mathf.Sin(t * Mathf.PI * 0.5f) * 1.2f; // lunge into the hit
                scale = 1f + snapAge * 0.6f;                       // and grow as it goes
                alpha = Mathf.Clamp01(1f - (snapAge - 0.15f) / 0.3f);
                sr.color = new Color(1f, 1f, 1f, alpha);
                if (snapAge > 0.45f)
                {
                    UnityEngine.Object.Destroy(gameObject);
                    return;
                }
            }
            else if (awayAge >= 0f)
            {
                awayAge += dt;
                // Fades linearly to nothing over 0.3 s, then destroys itself.
                alpha = Mathf.Clamp01(1f - awayAge / 0.3f);
                sr.color = new Color(1f, 1f, 1f, alpha);
                if (awayAge > 0.3f)
                {
                    UnityEngine.Object.Destroy(gameObject);
                    return;
                }
            }
            else
            {
                // The check uses the smoothed position, so on other clients it can lag the owner's
                // real Reach test. In reach, the hand shakes more than three times as hard and
                // turns fully opaque.
                bool live = target != null && Vector2.Distance(shown, target.transform.position) <= Flick.Reach;
                pos += UnityEngine.Random.insideUnitCircle * (live ? 0.05f : 0.015f);
                sr.color = live ? Color.white : new Color(0.75f, 0.75f, 0.75f, 0.85f);
            }
            transform.position = pos;
            float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            transform.rotation = Quaternion.Euler(0f, 0f, angle);
            // A negative y-scale when pointing left keeps the rotated sprite from being upside
            // down.
            transform.localScale = new Vector3(scale, dir.x < 0f ? -scale : scale, 1f);
        }
    }
}
