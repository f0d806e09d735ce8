/*
 * Drops a turret on the ground below the player on the ability key, and makes it fire a bolt
 * whenever the owner fires. Placing and firing both go through RPCs, so every client builds and
 * fires the same turret from the same numbers. The static Placed map links each owner ID to its
 * current TurretBody: RPCA_Place replaces any earlier turret and RPCA_Fire looks it up. TurretBody
 * turns its barrel toward the owner's aim each frame and, when told to fire, shoots a bolt for
 * half the owner's bullet damage and kicks the barrel back.
 */
using System;
using System.Collections.Generic;
using ModdingUtils.MonoBehaviours;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace EvtaLix.Effects
{
    // ===== Turret =====
    //   The ability key drops a turret on the ground below the player.  Each
    //   time the owner fires, the turret fires one bolt toward the owner's aim
    //   (at most once per frame) for half the owner's bullet damage.  Placing
    //   a new turret removes the old one.

    public class TurretBuddy : EvtaLix.Core.KeyAbility
    {
        protected override KeyCode Key => EvtaLix.Plugin.TurretKey.Value;
        protected override float BaseCooldown => 5f;
        protected override Color PipColor => new Color(0.6f, 0.75f, 0.9f, 1f);
        public const float DamageFactor = 0.5f;
        internal static readonly Color Steel = new Color(0.35f, 0.38f, 0.45f, 1f);
        /// <summary>
        /// Shared by every owner and by the static RPC handlers; an entry can refer to a destroyed
        /// turret, so each lookup also checks it against null.
        /// </summary>
        internal static readonly Dictionary<int, TurretBody> Placed = new Dictionary<int, TurretBody>();
        private Gun gun;
        /// <summary>
        /// Several shoot events in one frame produce only one turret bolt.
        /// </summary>
        private int lastShotFrame = -1;

        protected override void Start()
        {
            base.Start();
            if (player == null) return;
            gun = player.data.weaponHandler.gun;
            // Removed again in OnDestroy so a destroyed ability leaves no handler on the gun.
            gun.ShootPojectileAction += OnShoot;
        }

        protected override void OnDestroy()
        {
            if (gun != null) gun.ShootPojectileAction -= OnShoot;
            base.OnDestroy();
        }

        protected override bool OnActivateOwner()
        {
            var pos = EvtaLix.Core.ZenUtil.GroundBelow(player.transform.position, 6f);
            // The ground point is found on the owner's client and sent as coordinates, so every
            // client places the turret at the same spot.
            NetworkingManager.RPC(typeof(TurretBuddy), "RPCA_Place", player.playerID, pos.x, pos.y);
            return true;
        }

        protected override void ResetSpawns()
        {
            // Only the turret object is destroyed; its Placed entry stays and reads as null
            // afterward.
            if (player != null && Placed.TryGetValue(player.playerID, out var t)
                && t != null) UnityEngine.Object.Destroy(t.gameObject);
        }

        private void OnShoot(GameObject projectile)
        {
            // Only the owner's client sends the fire RPC, so each shot makes one bolt rather than
            // one per client.
            if (player == null || !EvtaLix.Core.ZenUtil.IsMine(player)
                || Time.frameCount == lastShotFrame) return;
            if (!Placed.TryGetValue(player.playerID, out var t) || t == null) return;
            lastShotFrame = Time.frameCount;
            var dir = EvtaLix.Core.ZenUtil.AimPoint(player) - t.Muzzle;
            // An aim point within 0.1 units of the muzzle (squared length under 0.01) falls back
            // to the aim direction instead of normalizing a near-zero vector.
            dir = dir.sqrMagnitude < 0.01f
                ? EvtaLix.Core.ZenUtil.AimDirection(player) : dir.normalized;
            NetworkingManager.RPC(typeof(TurretBuddy), "RPCA_Fire",
                player.playerID, dir.x, dir.y);
        }

        [UnboundRPC]
        private static void RPCA_Place(int ownerId, float x, float y)
        {
            var p = EvtaLix.Core.ZenUtil.GetPlayer(ownerId);
            if (p == null) return;
            // Any earlier turret of this owner is destroyed before the new one takes its map
            // entry.
            if (Placed.TryGetValue(ownerId, out var old) && old != null)
                UnityEngine.Object.Destroy(old.gameObject);
            var go = new GameObject("Zen_Turret");
            go.transform.SetParent(EvtaLix.Core.ZenSprites.Root, false);
            go.transform.position = new Vector3(x, y, 0f);
            var t = go.AddComponent<TurretBody>();
            t.owner = p;
            Placed[ownerId] = t;
            EvtaLix.Core.ZenFx.Puff(new Vector2(x, y),
                new Color(0.8f, 0.8f, 0.85f), 8, 4f, 0.15f, 0.4f);
        }

        [UnboundRPC]
        private static void RPCA_Fire(int ownerId, float dx, float dy)
        {
            if (EvtaLix.Core.ZenUtil.GetPlayer(ownerId) == null) return;
            if (!Placed.TryGetValue(ownerId, out var t) || t == null) return;
            t.Fire(new Vector2(dx, dy));
        }
    }

    /// <summary>A turret: a base and a barrel sprite on the ground; the barrel
    /// follows the owner's aim and fires the owner's bolt.</summary>
    public class TurretBody : MonoBehaviour
    {
        internal Player owner;
        private const float Size = 1.4f;
        private SpriteRenderer basePart, barrel;
        private float recoil;

        /// <summary>
        /// Barrel tip, 0.55 * 1.4 = 0.77 units along the barrel's facing; before Start has made the
        /// barrel it is the turret's own position.
        /// </summary>
        internal Vector2 Muzzle => barrel != null
            ? (Vector2)barrel.transform.position
              + (Vector2)barrel.transform.right * Size * 0.55f
            : (Vector2)transform.position;

        private void Start()
        {
            basePart = EvtaLix.Core.ZenSprites.MakeSprite("Zen_TurretBase",
                EvtaLix.Core.ZenSprites.Load("Spr_TurretBase.png", Size),
                transform.position + Vector3.up * Size * 0.4f, Color.white, 14);
            basePart.transform.SetParent(transform, true);
            barrel = EvtaLix.Core.ZenSprites.MakeSprite("Zen_TurretBarrel",
                EvtaLix.Core.ZenSprites.Load("Spr_TurretBarrel.png", Size),
                transform.position + Vector3.up * Size * 0.62f, Color.white, 15);
            barrel.transform.SetParent(transform, true);
        }

        private void Update()
        {
            if (owner == null) { Destroy(gameObject); return; }
            if (barrel == null) return;
            // The owner's client aims at the exact aim point; other clients aim at a point 12
            // units along the owner's aim direction.
            var target = EvtaLix.Core.ZenUtil.IsMine(owner)
                ? EvtaLix.Core.ZenUtil.AimPoint(owner)
                : (Vector2)owner.transform.position
                  + EvtaLix.Core.ZenUtil.AimDirection(owner) * 12f;
            var origin = (Vector2)(transform.position + Vector3.up * Size * 0.62f);
            var d = target - origin;
            var ang = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
            // Recoil falls at 1.5 units per second, so the 0.15 kick from Fire settles in 0.1 s.
            recoil = Mathf.MoveTowards(recoil, 0f, Time.deltaTime * 1.5f);
            barrel.transform.rotation = Quaternion.Euler(0f, 0f, ang);
            barrel.transform.position = origin
                - (Vector2)(barrel.transform.right * recoil);
            // Flipping Y when aiming left keeps the barrel sprite upright after a rotation past 90
            // degrees.
            barrel.transform.localScale = new Vector3(1f,
                d.x < 0f ? -1f : 1f, 1f);
        }

        internal void Fire(Vector2 dir)
        {
            var dmg = EvtaLix.Core.ZenUtil.BulletDamage(owner) * TurretBuddy.DamageFactor;
            // Bolt speed is 55 times the gun's projectile speed, with that multiplier floored at
            // 0.5, so never below 27.5.
            var speed = 55f * Mathf.Max(0.5f, owner.data.weaponHandler.gun.projectileSpeed);
            var b = EvtaLix.Core.ZenBolt.Fire(owner, Muzzle, dir * speed, dmg,
                new Color(1f, 0.85f, 0.45f, 1f), 0.32f);
            b.life = 2.5f;
            recoil = 0.15f;
            EvtaLix.Core.ZenFx.Burst(Muzzle,
                new Color(1f, 0.9f, 0.6f, 0.8f), 0.1f, 0.6f, 0.1f);
        }
    }
}
