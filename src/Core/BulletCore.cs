using System;
using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace EvtaLix.Core
{
    /// <summary>
    /// Base for components that ride on a fired bullet. Finds the bullet's movement and shooter,
    /// runs only on the first copy when a shot spawns several, and offers helpers for steering,
    /// keeping alive and removing the bullet.
    /// </summary>
    public abstract class BulletMod : MonoBehaviour
    {
        protected MoveTransform move;
        protected Player shooter;
        protected GameObject bullet;
        protected float age;
        protected float startSpeed;
        /// <summary>How many bullets came out of the same shot (1 for single-point weapons).</summary>
        protected int Copies { get; private set; } = 1;

        /// <summary>False once the bullet is gone — stop updating it.</summary>
        protected bool Live { get; private set; }

        protected virtual void Start()
        {
            // The template held by BulletTemplates sits unparented and must not act as a bullet.
            if (transform.parent == null) { return; }      // the unattached template itself
            move = GetComponentInParent<MoveTransform>();
            var attack = GetComponentInParent<SpawnedAttack>();
            shooter = attack != null ? attack.spawner : null;
            if (shooter == null)
            {
                var hit = GetComponentInParent<ProjectileHit>();
                if (hit != null) { shooter = hit.ownPlayer; }
            }
            if (move == null || shooter == null) { return; }
            bullet = move.transform.root.gameObject;
            // Every copy of the shot carries this component, so the copy count is just how many exist.
            Component[] all = bullet.GetComponentsInChildren(GetType(), true);
            // Only the first copy survives here; the others never set Live, so their Update does
            // nothing.
            if (all.Length > 1 && all[0] != this) { return; }   // only the first copy runs
            Copies = Mathf.Max(1, all.Length);
            // Floored at 15 so a bullet spawned slow or still still gets a usable reference speed.
            startSpeed = Mathf.Max(15f, move.velocity.magnitude);
            Live = true;
            OnBulletStart();
        }

        protected virtual void Update()
        {
            if (!Live) { return; }
            if (bullet == null) { Live = false; return; }   // hit/expired without us seeing it
            age += Time.deltaTime;
            OnBulletUpdate();
        }

        protected virtual void OnBulletStart() { }
        protected virtual void OnBulletUpdate() { }

        // ---------- reusable core pieces ----------

        /// <summary>
        /// The direction this bullet travels in, read from its live velocity. Falls back to the aim
        /// direction while the bullet has no velocity yet, or when it flies within 10° of the aim.
        /// </summary>
        protected Vector2 AimedDirection()
        {
            Vector2 vel = move.velocity;
            Vector2 aim = ZenUtil.AimDirection(shooter);
            // A near-zero velocity has no reliable direction, so the aim is used instead.
            if (vel.sqrMagnitude < 0.01f) { return aim; }
            Vector2 flown = vel.normalized;
            // Within 10° the aim is preferred so small spread or drift does not bend the effect.
            if (Mathf.Abs(Vector2.SignedAngle(aim, flown)) <= 10f) { return aim; }
            return flown;
        }

        /// <summary>
        /// p projected onto the aim line through the shooter's position, but only when dir is within
        /// 1° of the current aim; otherwise p is returned unchanged.
        /// </summary>
        protected Vector2 OntoAimLine(Vector2 p, Vector2 dir)
        {
            Vector2 aim = ZenUtil.AimDirection(shooter);
            // Only snaps when dir is within 1° of the aim; a turned bullet keeps its own position.
            if (Vector2.Angle(aim, dir) > 1f) { return p; }
            Vector2 o = shooter.transform.position;
            return o + aim * Vector2.Dot(p - o, aim);
        }

        /// <summary>
        /// The bullet's direction if it has turned away from the aim; otherwise, for a local mouse
        /// player, the direction from the shooting origin to the mouse; otherwise the aim direction.
        /// </summary>
        protected Vector2 CrosshairDirection()
        {
            Vector2 vel = AimedDirection();
            Vector2 aim = ZenUtil.AimDirection(shooter);
            if (Vector2.Angle(vel, aim) > 0.5f) { return vel; }
            if (ZenUtil.IsMine(shooter) && ZenUtil.UsesMouse(shooter))
            {
                Vector2 toMouse = ZenUtil.AimPoint(shooter) - EvtaLix.Effects.ExtendoArmo.Origin(shooter);
                // Needs the mouse more than 0.5 units away and in front of the aim, else its
                // direction is unreliable.
                if (toMouse.sqrMagnitude > 0.25f && Vector2.Dot(toMouse, aim) > 0f) { return toMouse.normalized; }
            }
            return aim;
        }

        /// <summary>
        /// Moves the bullet onto the line through the shooting origin along dir (never behind the origin).
        /// </summary>
        protected void SnapToLine(Vector2 dir)
        {
            if (bullet == null || shooter == null) { return; }
            Transform t = bullet.transform;
            Vector2 o = EvtaLix.Effects.ExtendoArmo.Origin(shooter);
            Vector2 p = t.position;
            // The projection is clamped at 0 so a bullet behind the origin lands on the origin,
            // never behind it.
            Vector2 onto = o + dir * Mathf.Max(0f, Vector2.Dot(p - o, dir));
            t.position = new Vector3(onto.x, onto.y, t.position.z);
        }

        /// <summary>Stop walls and collisions wearing the bullet down, so the effect owns removing it.</summary>
        protected void MakeUnbreakable()
        {
            foreach (ProjectileCollision pc in bullet.GetComponentsInChildren<ProjectileCollision>(true))
            {
                pc.health = 1000000000f;
                var ray = bullet.GetComponentInChildren<RayCastTrail>();
                // Removes the collision layer from the trail's raycast mask so it stops
                // registering hits on it.
                if (ray != null) { ray.mask &= ~(1 << pc.gameObject.layer); }
            }
        }

        protected void KeepAlive()
        {
            var expire = bullet.GetComponentInChildren<RemoveAfterSeconds>();
            // Disabling the timer means the mod must call Kill itself, or the bullet lives until
            // destroyed otherwise.
            if (expire != null) { expire.enabled = false; }
        }

        protected void Kill()
        {
            Live = false;
            if (bullet != null) { UnityEngine.Object.Destroy(bullet); }
        }

        /// <summary>Hide a prefab's own body graphics (we draw our own), keeping any given child.</summary>
        protected void HideDefaultVisuals(Transform keep)
        {
            foreach (Renderer r in bullet.GetComponentsInChildren<Renderer>())
            {
                if (keep == null || !r.transform.IsChildOf(keep))
                {
                    r.enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// State-mod prefabs: one persistent GameObject per BulletMod type holding that component,
    /// so every card sharing a state adds just the component to a shot.
    /// </summary>
    public static class BulletTemplates
    {
        private static readonly Dictionary<Type, GameObject> templates = new Dictionary<Type, GameObject>();

        public static GameObject Get<T>() where T : BulletMod
        {
            GameObject go;
            // A template destroyed since caching reads as null and is rebuilt.
            if (templates.TryGetValue(typeof(T), out go) && go != null) { return go; }
            go = new GameObject("Zen_" + typeof(T).Name, typeof(T));
            UnityEngine.Object.DontDestroyOnLoad(go);
            // Placed far away so the template never overlaps play.
            go.transform.position = new Vector3(0f, 100000f, 0f);   // nowhere near a shot
            templates[typeof(T)] = go;
            return go;
        }

        /// <summary>ObjectsToSpawn that just contributes a mod to the next shot — no spawned object.</summary>
        public static ObjectsToSpawn Spawn<T>() where T : BulletMod
        {
            return new ObjectsToSpawn { AddToProjectile = Get<T>() };
        }
    }
}
