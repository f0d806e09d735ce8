/*
 * Each bullet of a trick card gets a HitTrick that carries the shooter and the trick's RPC type.
 * On a hit, the shooter's client filters the victim and calls RPCA_Hit on that type. Tricks is the
 * shared timer table, keyed by trick name and player id. Start stores an end time and a longer
 * immunity time, Active and Immune compare these with Time.time, and End clears only the end time,
 * so immunity outlasts the effect.
 */
using System;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using HarmonyLib;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // The shared half of the hit tricks: the shooter's client turns a hit on an enemy that is not
    // blocking and not immune into one RPC on the trick's type, carrying the victim and the side
    // they were hit from.
    public abstract class HitTrickRound : BulletMod
    {
        protected override void OnBulletStart()
        {
            ProjectileHit ph = bullet.GetComponentInChildren<ProjectileHit>();
            if (ph == null) return;
            // The effect is added only to bullets that have a ProjectileHit to report hits.
            HitTrick ht = bullet.AddComponent<HitTrick>();
            ht.shooter = shooter;
            ht.rpc = Rpc;
            if (ph.effects != null) ph.effects.Add(ht);
        }

        protected abstract Type Rpc { get; }
    }

    public class HitTrick : RayHitEffect
    {
        public Player shooter;
        public Type rpc;
        private int lastFrame = -1;

        public override HasToReturn DoHitEffect(HitInfo hit)
        {
            // Allows at most one trick per bullet per frame, even if several hit callbacks arrive
            // in that frame.
            if (lastFrame == Time.frameCount) return HasToReturn.canContinue;
            lastFrame = Time.frameCount;

            if (hit == null || hit.transform == null || shooter == null || rpc == null) return HasToReturn.canContinue;
            if (!ZenUtil.IsMine(shooter)) return HasToReturn.canContinue;

            Player victim = hit.transform.GetComponentInParent<Player>();
            if (victim == null || victim.teamID == shooter.teamID || !ZenUtil.IsActive(victim)) return HasToReturn.canContinue;
            if (victim.data.block != null && victim.data.block.IsBlocking()) return HasToReturn.canContinue;
            // The type's name is used as the trick key, which matches the strings the trick types
            // pass to Start, such as "Bowled" and "Ragdoll".
            if (Tricks.Immune(rpc.Name, victim.playerID)) return HasToReturn.canContinue;

            // A victim at or to the right of the shooter gets +1, so the trick pushes them away
            // from the shooter.
            int rollDir = victim.transform.position.x >= shooter.transform.position.x ? 1 : -1;
            NetworkingManager.RPC(rpc, "RPCA_Hit", victim.playerID, rollDir);
            return HasToReturn.canContinue;
        }
    }

    internal static class Tricks
    {
        private static readonly System.Collections.Generic.Dictionary<string, float> until = new System.Collections.Generic.Dictionary<string, float>();
        private static readonly System.Collections.Generic.Dictionary<string, float> immune = new System.Collections.Generic.Dictionary<string, float>();

        internal static void Start(string kind, int id, float seconds, float lockout)
        {
            // Keys join name and id, so "Bowled" for player 3 becomes "Bowled3".
            until[kind + id.ToString()] = Time.time + seconds;
            // For example, starting at 10 s with 1.5 s and a 3 s lockout gives active until 11.5 s
            // and immune until 14.5 s.
            immune[kind + id.ToString()] = Time.time + seconds + lockout;
        }

        internal static bool Active(string kind, int id)
        {
            float t;
            return until.TryGetValue(kind + id.ToString(), out t) && Time.time < t;
        }

        internal static bool Immune(string kind, int id)
        {
            float t;
            return immune.TryGetValue(kind + id.ToString(), out t) && Time.time < t;
        }

        internal static void End(string kind, int id) => until.Remove(kind + id.ToString());
        internal static bool Any { get { return until.Count > 0; } }
    }
}
