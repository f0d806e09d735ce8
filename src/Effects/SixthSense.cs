using System;
using System.Collections.Generic;
using HarmonyLib;
using ModdingUtils.RoundsEffects;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Automatic dodging. When an enemy bullet is about to reach this player
    // the card asks for a shield press, which the input patch hands to
    // GeneralInput so the block goes through the normal path.
    [HarmonyPatch(typeof(HealthHandler), "DoDamage", new Type[] { typeof(Vector2), typeof(Vector2), typeof(Color), typeof(GameObject), typeof(Player), typeof(bool), typeof(bool), typeof(bool) })]
    public class SixthSense : StackingEffect
    {
        public const float Thorns = 0.20f;
        public const float Lead = 0.14f;

        // Players whose shield should be pressed on the next input update.
        internal static readonly HashSet<int> press = new HashSet<int>();

        Player player;
        void Start() { player = GetComponentInParent<Player>(); }

        void Update()
        {
            // Only the owner's machine decides on a dodge, and only while the player is active.
            if (Retired || player == null || !ZenUtil.IsMine(player) || !ZenUtil.IsActive(player)) return;
            Block b = player.data.block;
            // A shield already up is left alone.
            if (b == null || b.IsBlocking()) return;
            Vector2 me = player.transform.position;
            // The reach is the player's hit radius plus a 0.45 margin.
            float reach = ZenUtil.HitRadius(player) + 0.45f;
            foreach (ProjectileHit ph in ZenUtil.Bullets())
            {
                if (ph == null || ph.ownPlayer == null || ph.ownPlayer.teamID == player.teamID) continue;
                MoveTransform mt = ZenUtil.BulletMover(ph);
                if (mt == null) continue;
                Vector2 v = (Vector2)mt.velocity;
                float speed = v.magnitude;
                // Near-still bullets are ignored; the tests below divide by speed.
                if (speed < 0.5f) continue;
                Vector2 rel = me - (Vector2)ph.transform.position;
                // A bullet already within reach triggers a press at once.
                if (rel.magnitude < reach) { press.Add(player.playerID); return; }
                float along = Vector2.Dot(rel, v) / speed;   // closing if positive
                if (along <= 0f) continue;                   // flying away
                // The cross product over speed is the bullet path's closest distance to me, which
                // must fall within reach.
                if (Mathf.Abs(rel.x * v.y - rel.y * v.x) / speed > reach) continue;
                // The time to closest approach must be at most 0.14 s, e.g. 5 units along at speed
                // 50 is 0.1 s.
                if (along / speed > Lead) continue;
                // One press is enough, so the scan stops at the first threat.
                press.Add(player.playerID); return;
            }
        }
    }

    // The thorns. A share of any damage another player deals me goes back
    // to whoever dealt it.
    [HarmonyPatch(typeof(HealthHandler), "DoDamage", new Type[] { typeof(Vector2), typeof(Vector2), typeof(Color), typeof(GameObject), typeof(Player), typeof(bool), typeof(bool), typeof(bool) })]
    internal static class SixthSenseThornsPatch
    {
        static void Prefix(HealthHandler __instance, out float __state)
        {
            CharacterData me = __instance.GetComponent<CharacterData>();
            // Health before the hit is recorded so Postfix can measure what the hit actually
            // removed.
            __state = me != null ? me.health : 0f;
        }

        static void Postfix(HealthHandler __instance, Player damagingPlayer, float __state)
        {
            try
            {
                if (damagingPlayer == null) return;
                CharacterData me = __instance.GetComponent<CharacterData>();
                if (me == null || me.player == null || damagingPlayer == me.player || me.dead) return;
                // Only the defender's machine reflects, and only while SixthSense is live on them.
                if (!ZenUtil.IsMine(me.player) || StackingEffect.Live<SixthSense>(me.player, null) == null) return;
                // Dealt is the real drop in health; a blocked hit drops nothing and reflects
                // nothing.
                float dealt = __state - me.health;
                if (dealt < 1f || !ZenUtil.IsActive(damagingPlayer)) return;
                Vector2 dir = (Vector2)damagingPlayer.transform.position - (Vector2)me.player.transform.position;
                // 20% goes back, with no scaling by copies held.
                ZenUtil.Damage(me.player, damagingPlayer, dealt * SixthSense.Thorns, dir);
            }
            catch { }
        }
    }
}
