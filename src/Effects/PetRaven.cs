/*
 * A pet that makes three curved dives through a target. The owner's client chooses a target within
 * 12 units and broadcasts the hunt. Every client then animates the swoops along quadratic Bézier
 * curves. Damage is dealt only on the owner's client, at most once per swoop and never while the
 * victim is blocking. Each hit also broadcasts a feather puff.
 */
using System.Linq;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // PET RAVEN — dives at a target three times; each swoop that passes
    // through their hitbox pecks for 5% max health, once per swoop.
    public class PetRaven : Summon
    {
        public const float Range = 12f;     // the dive comes from farther out
        public const float Every = 6f;
        public const float PeckFrac = 0.05f;
        public const float SwoopTime = 0.45f;
        public const int Swoops = 3;

        protected override string SpriteFile => "Spr_Pet_Raven.png";
        protected override float Interval => Every;
        private Player victim;
        private int swoop = -1;             // -1 idle, 0-2 diving
        /// <summary>
        /// Seconds elapsed in the current swoop.
        /// </summary>
        private float st;
        /// <summary>
        /// These are the start, end and control points of the current quadratic Bézier curve. They
        /// are recomputed at the start of every swoop.
        /// </summary>
        private Vector2 from, to, ctrl;
        private bool hitThis;

        protected override bool OwnerTick()
        {
            // No new hunt starts while swoops are still running.
            if (swoop >= 0) return false;
            Player v = Target(Range);
            if (v == null) return false;
            NetworkingManager.RPC(typeof(PetRaven), nameof(RPCA_Hunt), owner.playerID, v.playerID);
            return true;
        }

        [UnboundRPC]
        private static void RPCA_Hunt(int ownerId, int targetId)
        {
            PetRaven pet = Summon.Of<PetRaven>(ownerId);
            Player victim = ZenUtil.GetPlayer(targetId);
            if (pet == null || victim == null) return;
            pet.victim = victim;
            pet.swoop = 0;
            pet.StartSwoop();
        }

        private void StartSwoop()
        {
            st = 0f;
            hitThis = false;
            from = PetPos;
            Vector2 c = victim.transform.position;
            Vector2 d = c - from;
            // Falls back to a rightward direction when the pet is almost on the victim, so
            // Normalize never gets a zero vector.
            if (d.sqrMagnitude < 0.01f) d = Vector2.right;
            d.Normalize();
            // With the pet at (0,0) and the victim at (4,0): d is (1,0), to is (7.5,1.5) and ctrl
            // is (3.5,0). The curve therefore dips just short of the victim and rises past it.
            to = c + d * 3.5f + Vector2.up * 1.5f;   // through and back up, like a vulture
            ctrl = c - d * 0.5f;
        }

        protected override void OnUpdate()
        {
            if (swoop < 0) return;
            // The hunt is aborted if the victim disappears or becomes inactive partway through.
            if (victim == null || !ZenUtil.IsActive(victim)) { swoop = -1; overridePos = null; return; }
            st += Time.deltaTime;
            // Progress runs from 0 to 1 over 0.45 s.
            float t = Mathf.Clamp01(st / SwoopTime);
            Vector2 a = Vector2.Lerp(from, ctrl, t);
            Vector2 b = Vector2.Lerp(ctrl, to, t);
            // Two nested lerps give the quadratic Bézier point at t.
            Vector2 pos = Vector2.Lerp(a, b, t);
            overridePos = pos;

            // The peck lands once per swoop, only on the owner's client, when the curve point is
            // within the victim's hit radius plus 0.35 and the victim is not blocking.
            if (!hitThis && ZenUtil.IsMine(owner)
                && Vector2.Distance(pos, victim.transform.position)
                   < ZenUtil.HitRadius(victim) + 0.35f
                && !victim.data.block.IsBlocking())
            {
                hitThis = true;
                // Deals 5% of max health, for example 5 damage on a 100-health victim. The
                // knockback direction is taken from the swoop's start-to-end vector.
                ZenUtil.Damage(owner, victim, victim.data.maxHealth * PeckFrac, to - from);
                NetworkingManager.RPC(typeof(PetRaven), nameof(RPCA_Peck), victim.playerID);
            }

            if (t >= 1f)
            {
                swoop++;
                // After the third swoop the pet goes idle and returns to its usual position.
                if (swoop >= Swoops) { swoop = -1; overridePos = null; victim = null; }
                else StartSwoop();
            }
        }

        [UnboundRPC]
        private static void RPCA_Peck(int targetId)
        {
            Player t = ZenUtil.GetPlayer(targetId);
            if (t != null)
                ZenFx.Puff(t.transform.position, new Color(0.15f, 0.12f, 0.2f), 6, 3f, 0.12f, 0.4f);
        }

        protected override void OnInactive()
        {
            swoop = -1;
            victim = null;
        }
    }
}
