/*
 * Holds the bullet side of the catch effect. Each round carrying this mod gets a CatchHit hook,
 * which reports enemy hits to the shooter's CatchEmAll so a mark can be set. On the owner's
 * client, a round fired while the effect is armed uses up the arm and becomes the catcher. The
 * catcher shows a spinning ring, records its last position and heading each update, and calls Land
 * with them when the round is destroyed.
 */
using System;
using ModdingUtils.Extensions;
using UnboundLib;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    public class CatchRound : BulletMod
    {
        private bool catcher;
        private CatchEmAll fx;
        private Vector2 lastPos;
        private Vector2 lastDir;
        private Transform ring;

        protected override void OnBulletStart()
        {
            // May be null when the shooter lacks the effect; CatchHit looks the effect up again
            // for itself when a hit lands.
            fx = ZenUtil.GetEffect<CatchEmAll>(shooter);
            // Enemy hits set/keep the mark for the owner's reference.
            var hit = bullet.GetComponentInChildren<ProjectileHit>();
            if (hit != null)
            {
                // Reuses an existing CatchHit, and the Contains check keeps it from being added to
                // the effect list twice.
                var ce = bullet.GetComponent<CatchHit>() ?? bullet.AddComponent<CatchHit>();
                ce.shooter = shooter;
                if (hit.effects != null && !hit.effects.Contains(ce))
                {
                    hit.effects.Add(ce);
                }
            }
            lastPos = bullet.transform.position;
            // A zero velocity normalizes to a zero vector; SafeSpot later treats that as down.
            lastDir = ((Vector2)move.velocity).normalized;
            // Only the owner's client can make a catcher, and clearing armed here limits it to one
            // round per arming.
            if (fx != null && ZenUtil.IsMine(shooter) && fx.armed)
            {
                fx.armed = false;
                catcher = true;
                var r = ZenSprites.MakeSprite("Zen_CatchBullet", ZenSprites.Load("Spr_Target.png", 0.7f),
                    lastPos, CatchEmAll.MarkColor, 16);
                ring = r.transform;
            }
        }

        protected override void OnBulletUpdate()
        {
            lastPos = bullet.transform.position;
            var v = (Vector2)move.velocity;
            // Headings are only updated above a small speed, so a round that nearly stops keeps
            // its last real direction for the landing.
            if (v.sqrMagnitude > 0.01f)
            {
                lastDir = v.normalized;
            }
            if (ring != null)
            {
                ring.position = lastPos;
                // One full turn per second.
                ring.Rotate(0f, 0f, 360f * Time.deltaTime);
            }
        }

        private void OnDestroy()
        {
            // The ring goes away with every round. Only a catcher calls Land, and the cleared flag
            // keeps it to one call.
            if (ring != null)
            {
                UnityEngine.Object.Destroy(ring.gameObject);
            }
            if (!catcher || fx == null || shooter == null)
            {
                return;
            }
            catcher = false;
            fx.Land(lastPos, lastDir);
        }
    }

    // At most one enemy hit per frame — the ProjectileHit list can hit the same thing twice.
    public class CatchHit : RayHitEffect
    {
        public Player shooter;

        /// <summary>
        /// Shared across all hits on this bullet; -1 lets the first call proceed.
        /// </summary>
        private int lastFrame = -1;

        public override HasToReturn DoHitEffect(HitInfo hit)
        {
            // The frame is claimed before the validity checks, so a rejected hit also blocks any
            // later hit in the same frame.
            if (lastFrame == Time.frameCount)
            {
                return HasToReturn.canContinue;
            }
            lastFrame = Time.frameCount;
            // Only the shooter's own client reports hits, matching where CatchEmAll's state lives.
            if (hit == null || hit.transform == null || shooter == null || !ZenUtil.IsMine(shooter))
            {
                return HasToReturn.canContinue;
            }
            var victim = hit.transform.GetComponentInParent<Player>();
            // Teammates and inactive players are ignored; the player is found by searching up from
            // the hit transform.
            if (victim == null || victim.teamID == shooter.teamID || !ZenUtil.IsActive(victim))
            {
                return HasToReturn.canContinue;
            }
            var fx = ZenUtil.GetEffect<CatchEmAll>(shooter);
            if (fx != null)
            {
                fx.OwnerHit(victim);
            }
            // Every path returns canContinue, so this hook never stops the bullet's other hit
            // effects.
            return HasToReturn.canContinue;
        }
    }
}
