/*
 * Turns a hit player's aim backwards for two seconds. The hit RPC starts the "CursedGun" trick and
 * gives the victim the Cursed curse, which puffs purple smoke at their gun and clears the trick
 * when it finishes. The Harmony postfix on GeneralInput.Update runs after the game has filled in
 * this frame's input and rewrites it for the local player. It reverses aim while cursed, mirrors
 * horizontal movement while moonwalking, and forces a jumpless roll while bowled.
 */
using System;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    public static class CursedGun
    {
        public const float Duration = 2f;
        public const float Lockout = 3f;

        internal static readonly Color Col = new Color(0.65f, 0.35f, 0.95f, 1f);

        [UnboundRPC]
        internal static void RPCA_Hit(int victimId, int dir)
        {
            Player victim = ZenUtil.GetPlayer(victimId);
            if (victim == null || !ZenUtil.IsActive(victim)) return;
            Tricks.Start("CursedGun", victimId, Duration, Lockout);
            Curse.Give<Cursed>(victim, Duration);
        }
    }

    public class CursedRound : HitTrickRound
    {
        protected override Type Rpc => typeof(CursedGun);
    }

    public class Cursed : Curse
    {
        protected override void Begin()
        {
            ZenFx.Burst(p.transform.position, new Color(CursedGun.Col.r, CursedGun.Col.g, CursedGun.Col.b, 0.6f), 0.4f, 2.4f, 0.25f);
        }

        protected override void Finish()
        {
            if (p != null) Tricks.End("CursedGun", p.playerID);
        }

        protected override void Tick()
        {
            // This returns early on about 70% of frames, so a puff spawns on roughly 30% of them.
            if (UnityEngine.Random.value > 0.3f) return;
            Gun gun = p.data.weaponHandler != null ? p.data.weaponHandler.gun : null;
            // Falls back to the body position when there is no weapon handler or gun.
            Vector2 pos = gun != null ? (Vector2)gun.transform.position : (Vector2)p.transform.position;
            ZenFx.Puff(pos + UnityEngine.Random.insideUnitCircle * 0.3f,
                new Color(CursedGun.Col.r, CursedGun.Col.g, CursedGun.Col.b, 0.7f), 1, 0.8f, UnityEngine.Random.Range(0.08f, 0.16f), 0.6f);
        }
    }

    // On the victim's own client: a cursed gun aims the opposite way, a moonwalking player walks the
    // opposite way to the input, and a bowled player is driven in the roll's direction with no jumping.
    [HarmonyPatch(typeof(GeneralInput), "Update")]
    internal static class HitTricksInputPatch
    {
        /// <summary>
        /// As a postfix it overwrites the values Update just computed, so the changed aim and
        /// direction are the ones used this frame.
        /// </summary>
        private static void Postfix(GeneralInput __instance)
        {
            // Any only counts stored entries, and expired entries stay until End removes them, so
            // this skip only happens when nothing is stored at all.
            if (!Tricks.Any) return;

            CharacterData d = __instance.GetComponent<CharacterData>();
            // Only the owning client's input is rewritten; other clients see the result through
            // normal movement sync.
            if (d == null || d.player == null || !ZenUtil.IsMine(d.player)) return;

            int id = d.player.playerID;
            Vector3 wantAim = __instance.aimDirection;

            if (Tricks.Active("CursedGun", id))
                __instance.aimDirection = -wantAim;
            if (Tricks.Active("Moonwalk", id))
                __instance.direction = new Vector3(-__instance.direction.x, __instance.direction.y, __instance.direction.z);
            // Bowled is checked last, so it overrides a moonwalk mirror: a moonwalking, bowled
            // player with roll -1 gets direction (-1,0,0) whatever they press.
            if (Tricks.Active("Bowled", id))
            {
                int rollDir;
                // Defaults to rolling right when no direction was stored for this player.
                int d2 = Bowled.dir.TryGetValue(id, out rollDir) ? rollDir : 1;
                __instance.direction = new Vector3(d2, 0f, 0f);
                __instance.jumpWasPressed = false;
                __instance.jumpIsPressed = false;
            }
        }
    }
}
