/*
 * Launches a grappling hook on a key press and relays what happens to it between clients. On the
 * owner's client, OnActivateOwner picks an aim direction, derives flight speed and gravity from
 * the equipped gun through BulletFlight, and picks a player to lean toward. It then broadcasts
 * RPCA_Launch, which replaces that owner's hooks with a new GrappleHook. The hook reports catches
 * through RPCA_Grab and blocked hits through RPCA_Knocked, whose handlers find the owner's hook
 * with FindObjectsOfType and update it. Only the victim's client starts the GrapplePull movement.
 */
using System;
using BepInEx;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using HarmonyLib;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>Key ability: throws a grappling hook that drags what it catches to the thrower.</summary>
    public class GrappleArm : KeyAbility
    {
        public static readonly Color Gold = new Color(1f, 0.78f, 0.25f, 1f);
        public static readonly Color Fire = new Color(1f, 0.5f, 0.15f, 1f);

        public const float MissCooldown = 5f;
        public const float HitCooldown = 10f;
        public const float SlowFactor = 0.3f;
        public const float SlowTime = 1.5f;
        public const float BonusDamage = 1.2f;
        public const float BonusTime = 5f;

        /// <summary>
        /// The miss cooldown is the base wait; after a catch, GrabbedCooldown overwrites
        /// cooldownLeft with the longer hit value, scaled by stacks.
        /// </summary>
        protected override float BaseCooldown => MissCooldown;
        protected override Color PipColor => Fire;
        protected override KeyCode Key => Plugin.GrappleKey.Value;

        protected override bool OnActivateOwner()
        {
            Gun gun = player.data.weaponHandler.gun;
            Vector2 origin = ExtendoArmo.Origin(player);
            Vector2 dir = ZenUtil.AimDirection(player);
            // With mouse aim, the line from the arm origin to the cursor replaces the aim
            // direction, unless the cursor is within 0.5 units of the origin (squared length
            // 0.25), in which case the aim direction is kept.
            if (ZenUtil.UsesMouse(player))
            {
                Vector2 p = ZenUtil.AimPoint(player) - origin;
                if (p.sqrMagnitude > 0.25f)
                {
                    dir = p.normalized;
                }
            }

            float speed, gravity;
            BulletFlight(gun, out speed, out gravity);

            // Lock on whoever the shot roughly heads for; an ally needs a
            // closer aim than a foe.
            Player locked = null;
            // Among players within 28 degrees of the shot, the smallest angle wins. A teammate's
            // angle is scaled by 1.4, so an ally 20 degrees off counts as 28 and is skipped, while
            // a foe 20 degrees off locks.
            float best = 999f;
            foreach (Player p2 in PlayerManager.instance.players)
            {
                if (p2 == null || p2 == player || !ZenUtil.IsActive(p2))
                {
                    continue;
                }
                Vector2 to = (Vector2)p2.transform.position - origin;
                float angle = Vector2.Angle(dir, to);
                if (p2.teamID == player.teamID)
                {
                    angle *= 1.4f;
                }
                if (angle < 28f && angle < best)
                {
                    best = angle;
                    locked = p2;
                }
            }

            Vector2 v = dir * speed;
            // The lock is sent as a player ID, with -1 meaning none; the hook object itself is
            // created only inside RPCA_Launch.
            NetworkingManager.RPC(typeof(GrappleArm), nameof(RPCA_Launch), player.playerID, origin.x, origin.y,
                v.x, v.y, gravity, locked != null ? locked.playerID : -1);
            return true;
        }

        private static void BulletFlight(Gun gun, out float speed, out float gravity)
        {
            // Uses the MoveTransform of the first projectile prefab; with no projectile or no
            // MoveTransform, force 40 and gravity 30 are used.
            GameObject obj = gun.projectiles != null && gun.projectiles.Length > 0
                ? gun.projectiles[0].objectToSpawn
                : null;
            MoveTransform move = obj != null ? obj.GetComponentInChildren<MoveTransform>(true) : null;

            // Turn what the owner's bullet is doing into this hook's numbers,
            // the weapon's speed and simulation multipliers included.
            float force = move != null ? move.localForce.magnitude : 40f;
            float grav = move != null ? move.gravity : 30f;
            float mult = 1f;
            try
            {
                // simulationSpeed is read by reflection and multiplied by the gun's projectile
                // simulation speed; if the read throws, mult stays 1.
                mult = (move != null
                    ? Traverse.Create(move).Field("simulationSpeed").GetValue<float>()
                    : 1f)
                    * gun.projectielSimulatonSpeed;
            }
            catch
            {
                // best effort
            }

            mult = Mathf.Clamp(mult, 0.5f, 2f);

            // Lobbed shots count for 60%: easier to land, never out of reach.
            speed = Mathf.Clamp(force * gun.projectileSpeed * mult * 0.6f, 20f, 50f);
            // Example with force 40, gravity 30 and every gun multiplier at 1: speed = 40 × 0.6 =
            // 24, inside 20–50, and gravity = 30 × 0.36 = 10.8, under the 30 cap. Gravity takes
            // mult squared because running time m times faster scales acceleration by m².
            gravity = Mathf.Clamp(grav * gun.gravity * mult * mult * 0.6f * 0.6f, 0f, 30f);
        }

        /// <summary>Sets the owner's grapple wait to the hit cooldown, shortened
        /// by extra stacks, once a hook catches someone.</summary>
        internal static void GrabbedCooldown(Player owner)
        {
            if (owner == null)
            {
                return;
            }
            // Only the first arm found is updated, because the loop returns after one pass. With 3
            // stacks the wait is 10 × 0.8² = 6.4 seconds; with 1 stack it is the full 10.
            GrappleArm[] arms = owner.GetComponentsInChildren<GrappleArm>();
            for (int i = 0; i < arms.Length; i++)
            {
                GrappleArm arm = arms[i];
                arm.cooldownLeft = HitCooldown * Mathf.Pow(0.8f, Mathf.Max(0, arm.Stacks - 1));
                return;
            }
        }

        protected override void ResetSpawns()
        {
            if (player == null)
            {
                return;
            }
            GrappleHook[] all = UnityEngine.Object.FindObjectsOfType<GrappleHook>();
            for (int i = 0; i < all.Length; i++)
            {
                if (all[i].Owner == player)
                {
                    all[i].Kill();
                }
            }
        }

        [UnboundRPC]
        private static void RPCA_Launch(int ownerId, float x, float y, float vx, float vy, float gravity, int lockId)
        {
            Player o = ZenUtil.GetPlayer(ownerId);
            if (o == null)
            {
                return;
            }

            // One hook per player: the new one replaces the old.
            GrappleHook[] all = UnityEngine.Object.FindObjectsOfType<GrappleHook>();
            for (int i = 0; i < all.Length; i++)
            {
                if (all[i].Owner == o)
                {
                    all[i].Kill();
                }
            }

            GameObject go = new GameObject("Zen_GrappleHook");
            go.transform.SetParent(ZenSprites.Root, false);
            GrappleHook hook = go.AddComponent<GrappleHook>();
            // The hook is parented under ZenSprites.Root and flies with no lock when lockId is
            // negative.
            hook.Init(o, new Vector2(x, y), new Vector2(vx, vy), gravity, lockId >= 0 ? ZenUtil.GetPlayer(lockId) : null);
        }

        [UnboundRPC]
        internal static void RPCA_Grab(int ownerId, int victimId, float x, float y)
        {
            Player o = ZenUtil.GetPlayer(ownerId);
            Player v = ZenUtil.GetPlayer(victimId);
            if (o == null || v == null)
            {
                return;
            }
            bool isEnemy = v.teamID != o.teamID;

            // Only the first hook found for this owner is grabbed. If this client has no such
            // hook, the visuals still play and the pull gets a null path, so GrapplePull has an
            // empty route and heads straight for its target within 0.6 seconds.
            GrappleHook hook = null;
            GrappleHook[] all = UnityEngine.Object.FindObjectsOfType<GrappleHook>();
            for (int i = 0; i < all.Length; i++)
            {
                if (all[i].Owner == o)
                {
                    hook = all[i];
                    break;
                }
            }
            if (hook != null)
            {
                hook.Grab(v, new Vector2(x, y));
            }

            // Everyone sees the catch, pointed back toward the thrower.
            GrappleFx.GrabFlash(new Vector2(x, y), (Vector2)o.transform.position - new Vector2(x, y), isEnemy);
            if (isEnemy)
            {
                GrappleMark.Mark(v, o);
            }
            GrappleRing.Show(v);

            // Only the victim's own client moves them: GrapplePull holds them for GrappleHook.Hold
            // seconds, then walks the hook's path in reverse.
            if (ZenUtil.IsMine(v))
            {
                GrapplePull.Begin(v, o, isEnemy, hook != null ? hook.path : null);
            }
        }

        [UnboundRPC]
        internal static void RPCA_Knocked(int ownerId, float x, float y)
        {
            Player o = ZenUtil.GetPlayer(ownerId);
            if (o == null)
            {
                return;
            }
            // Every hook of this owner bounces; Bounce ignores any that are already retracting.
            GrappleHook[] all = UnityEngine.Object.FindObjectsOfType<GrappleHook>();
            for (int i = 0; i < all.Length; i++)
            {
                if (all[i].Owner == o)
                {
                    all[i].Bounce(new Vector2(x, y));
                }
            }
        }
    }
}
