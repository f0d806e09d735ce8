/*
 * Runs a per-player lock-on cycle. On the owner's client, while not resting, Update picks the
 * enemy nearest the aim point, builds progress while that same enemy stays chosen, and after
 * LockTime sends an RPC that sets the target and shot count on every client. Bullets spend shots
 * through Use. Using the last shot, expiry, or the target going inactive clears the lock and
 * starts the rest period. One reticle sprite is created on demand, and a map reset or removal
 * clears everything.
 */
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Annihilation Reticle — lock an enemy by keeping them under your aim
    /// reticle for a second: it tightens and reddens, goes steady, and your
    /// next 3 BULLETS home onto it. Bullets fired in the same frame share
    /// one shot. After the shots are used (or the lock expires after 8s)
    /// there is a short rest before a new lock can start.
    /// </summary>
    public class LockOn : StackingEffect
    {
        public const float LockTime = 1f;
        public const float AimRadius = 3.5f; // aim-circle radius
        public const float Rest = 1f;        // pause before re-acquiring
        public const float Expire = 8f;
        public const int Shots = 3;

        internal static readonly Color Col = new Color(1f, 0.3f, 0.25f, 1f);

        private Player player;
        /// <summary>
        /// This is the enemy being aimed at but not yet locked. target holds the confirmed lock.
        /// </summary>
        private Player candidate;
        private float progress;
        private float rest;
        private float lockedFor;
        internal Player target;
        internal int shotsLeft;
        private Player frameTarget;
        /// <summary>
        /// Starts at -1 so the first call to Use never matches a real frame count.
        /// </summary>
        private int usedFrame = -1;
        private SpriteRenderer reticle;

        private void Start()
        {
            player = GetComponentInParent<Player>();
            if (player == null)
            {
                Destroy(gameObject);
                return;
            }
            ZenCleanup.OnReset += this.Clear;
        }

        private void OnDestroy()
        {
            ZenCleanup.OnReset -= this.Clear;
            // Clear also destroys the reticle sprite, so it does not outlive the effect.
            this.Clear();
        }

        private void Clear()
        {
            // lockedFor and usedFrame are not reset here. RPCA_Lock resets lockedFor when the next
            // lock starts.
            this.candidate = null;
            this.progress = 0f;
            this.rest = 0f;
            this.target = null;
            this.shotsLeft = 0;
            if (this.reticle != null)
            {
                Destroy(this.reticle.gameObject);
            }
            this.reticle = null;
        }

        /// <summary>Consume one homing shot. The first call in a frame decides for
        /// EVERY shot that frame, so a spread/burst group homes on the same target.</summary>
        internal Player Use()
        {
            if (this.usedFrame == Time.frameCount)
            {
                // Later calls in the same frame cost nothing and return the first call's answer,
                // even when that call used the last shot.
                return this.frameTarget;
            }
            if (this.shotsLeft <= 0 || this.target == null || !this.target.IsActive())
            {
                // A null result leaves usedFrame unchanged, so a later call in this frame checks
                // again.
                return null;
            }
            this.usedFrame = Time.frameCount;
            this.frameTarget = this.target;
            this.shotsLeft -= 1;
            // Three shots need three separate frames. The third clears the target and starts the 1
            // s rest.
            if (this.shotsLeft <= 0)
            {
                this.target = null;
                this.rest = Rest;
            }
            return this.frameTarget;
        }

        private void Update()
        {
            if (player == null)
            {
                return;
            }
            float dt = Time.deltaTime;
            // rest may go slightly negative. Only rest > 0 is tested.
            if (rest > 0f)
            {
                rest -= dt;
            }
            if (target != null)
            {
                lockedFor += dt;
                // This runs on every client, since the lock was set by RPC everywhere.
                if (!target.IsActive() || lockedFor > Expire)
                {
                    this.target = null;
                    this.shotsLeft = 0;
                    this.rest = Rest;
                }
            }
            if (this.target != null)
            {
                this.ShowReticle(this.target.transform.position, 1f, Col);
                // Returning here keeps the owner from acquiring a new candidate while locked.
                return;
            }
            // acquiring — only the owner, after the rest, while alive
            if (!player.IsMine() || rest > 0f || !player.IsActive())
            {
                candidate = null;
                progress = 0f;
                this.HideReticle();
                return;
            }
            Vector2 aim = player.AimPoint();
            Player cand = null;
            float best = float.MaxValue;
            foreach (Player e in PlayerManager.instance.players)
            {
                // Skips empty slots, teammates and inactive players.
                if (e == null || e.teamID == player.teamID || !e.IsActive())
                {
                    continue;
                }
                float dist = Vector2.Distance(aim, e.transform.position);
                // For example, an enemy with HitRadius 0.5 qualifies out to 4 u from the aim
                // point. The closest qualifying enemy wins.
                if (dist <= AimRadius + e.HitRadius() && dist < best) // hitbox-inclusive reticle
                {
                    best = dist;
                    cand = e;
                }
            }
            // Switching to another enemy, or to none, restarts the one-second count.
            if (cand != candidate)
            {
                this.candidate = cand;
                this.progress = 0f;
            }
            if (this.candidate == null)
            {
                this.HideReticle();
                return;
            }
            this.progress += dt;
            // At half progress the reticle is at scale 2 and halfway from translucent white to
            // red.
            float t = Mathf.Clamp01(this.progress / LockTime);
            // tighten + redden as the lock seats
            ShowReticle(candidate.transform.position, Mathf.Lerp(3f, 1f, t), Color.Lerp(new Color(1, 1, 1, 0.6f), Col, t));
            if (this.progress >= LockTime)
            {
                // Progress restarts, so a candidate that stays chosen can send another lock RPC
                // only after another full LockTime.
                this.progress = 0f;
                NetworkingManager.RPC(typeof(LockOn), nameof(RPCA_Lock), player.playerID, candidate.playerID);
            }
        }

        [UnboundRPC]
        private static void RPCA_Lock(int id, int targetId)
        {
            LockOn lo = id.GetPlayer().GetEffect<LockOn>();
            Player tgt = targetId.GetPlayer();
            if (lo == null || tgt == null)
            {
                return;
            }
            // Setting lockedFor to 0 restarts the 8 s expiry on each client.
            lo.target = tgt;
            lo.shotsLeft = Shots;
            lo.lockedFor = 0f;
            ZenFx.Burst(tgt.transform.position, new Color(Col.r, Col.g, Col.b, 0.6f), 2.5f, 1f, 0.2f);
            ZenAudio.Play("Sfx_Zap.wav", 0.05f, 2f);
        }

        private void ShowReticle(Vector2 at, float scale, Color c)
        {
            if (reticle == null)
            {
                // Created on first use with sorting order 19. HideReticle destroys it, so it is
                // rebuilt when shown again.
                reticle = ZenSprites.MakeSprite("Zen_LockReticle",
                    ZenSprites.Load("Spr_Reticle.png", 1.6f), at, c, 19);
            }
            reticle.transform.position = at;
            reticle.transform.localScale = Vector3.one * scale;
            // Spins at 90°/s while locked and 200°/s while acquiring.
            reticle.transform.rotation = Quaternion.Euler(0f, 0f, Time.time * (target != null ? 90f : 200f));
            reticle.color = c;
        }

        private void HideReticle()
        {
            if (reticle != null)
            {
                Destroy(reticle.gameObject);
            }
            reticle = null;
        }
    }
}
