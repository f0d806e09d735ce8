/*
 * Turns a bullet into a spinning hotdog that lives until its shooter dies, 30 seconds pass or a
 * reset fires. A static map from shooter id to that shooter's live rounds caps how many can exist
 * at once, and the oldest rounds are killed first when a new one starts. Each frame the sprite
 * follows the bullet, spins up on sharp changes of direction and squashes while that spin settles.
 * VanillaScreenEdge loads the Mayhem card's first spawn entry once and caches it, and the cached
 * value is null when that entry is missing.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    public class MeatYeetRound : BulletMod
    {
        public const float HotdogSize = 3.4f;
        public const float HitboxScale = 2f;
        public const float MaxLife = 30f;
        public const float SpinDrag = 2.2f;

        private static readonly Dictionary<int, List<MeatYeetRound>> current = new Dictionary<int, List<MeatYeetRound>>();

        private Transform dog;
        private float angle;
        private float spin;
        private float jiggle;
        private Vector2 lastDir;

        protected override void OnBulletStart()
        {
            KeepAlive();

            List<MeatYeetRound> mine;
            if (!current.TryGetValue(this.shooter.playerID, out mine))
            {
                mine = new List<MeatYeetRound>();
                current[this.shooter.playerID] = mine;
            }
            // Drops destroyed entries and any earlier listing of this round, so after the Add
            // below the round is counted once.
            mine.RemoveAll((MeatYeetRound m) => m == null || m == this);

            // The cap is 2, or 4 with two or more copies. With one copy and two rounds already
            // live, the oldest is killed and removed, leaving one, and this round makes two.
            int cap = Copies >= 2 ? 4 : 2;
            while (mine.Count >= cap)
            {
                MeatYeetRound old = mine[0];
                mine.RemoveAt(0);
                if (old != null)
                {
                    old.Kill();
                }
            }
            mine.Add(this);

            SpriteRenderer sr = ZenSprites.MakeSprite("Zen_Hotdog",
                ZenSprites.Load("Spr_Hotdog.png", HotdogSize), this.transform.position, Color.white, 15);
            this.dog = sr.transform;
            this.dog.SetParent(this.transform, true);
            HideDefaultVisuals(this.dog);

            RayCastTrail trail = bullet.GetComponentInChildren<RayCastTrail>();
            if (trail != null)
            {
                trail.size *= HitboxScale;
            }

            // Paired with the unsubscription in OnDestroy, so the reset event keeps no handler of
            // a destroyed round.
            ZenCleanup.OnReset += this.Kill;
        }

        protected override void OnBulletUpdate()
        {
            if (this.dog != null)
            {
                Vector2 v = this.move.velocity;
                // Below a speed of 0.1 a near-still bullet has no usable direction, so the last
                // direction is kept. On the first frame lastDir is zero and the angle snaps to the
                // travel direction.
                Vector2 dir = v.sqrMagnitude > 0.01f ? v.normalized : this.lastDir;
                if (this.lastDir.sqrMagnitude < 0.0001f)
                {
                    this.lastDir = dir;
                    this.angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
                }

                float bounce = Vector2.Angle(this.lastDir, dir);
                if (bounce > 35f)
                {
                    // The sign of the 2D cross product gives the turn's sense, positive for
                    // counterclockwise, so the spin follows the bounce. A 90 degree bounce adds
                    // 1240 degrees per second.
                    float side = Mathf.Sign(this.lastDir.x * dir.y - this.lastDir.y * dir.x);
                    if (side == 0f)
                    {
                        side = 1f;
                    }
                    this.spin += side * (700f + bounce * 6f);
                    this.jiggle = 1f;
                }
                this.lastDir = dir;

                // Each frame spin loses SpinDrag times the frame time of itself, about 3.7 percent
                // at 60 frames per second. Under 120 degrees per second the sprite eases back to
                // the travel heading.
                this.spin = Mathf.Lerp(this.spin, 0f, MeatYeetRound.SpinDrag * Time.deltaTime);
                this.angle += this.spin * Time.deltaTime;
                if (Mathf.Abs(this.spin) < 120f)
                {
                    float target = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
                    this.angle = Mathf.MoveTowardsAngle(this.angle, target, 360f * Time.deltaTime);
                }

                this.jiggle = Mathf.MoveTowards(this.jiggle, 0f, Time.deltaTime * 1.6f);
                // Jiggle falls from 1 to 0 in 0.625 seconds. That fades a 38 rad/s wobble that
                // stretches x while squashing y.
                float bob = Mathf.Sin(this.age * 38f) * 0.35f * this.jiggle;

                this.dog.position = this.bullet.transform.position;
                this.dog.rotation = Quaternion.Euler(0f, 0f, this.angle);
                this.dog.localScale = new Vector3(1f + bob, 1f - bob * 0.8f, 1f);
            }

            if (this.shooter == null || this.shooter.data.dead
                || this.age > MeatYeetRound.MaxLife)
            {
                this.Kill();
            }
        }

        private void OnDestroy()
        {
            ZenCleanup.OnReset -= this.Kill;
            List<MeatYeetRound> mine;
            if (this.shooter != null
                && MeatYeetRound.current.TryGetValue(this.shooter.playerID, out mine))
            {
                mine.Remove(this);
            }
        }
    }

    /// <summary>
    /// Borrows the screen-edge bounce from the first ObjectsToSpawn entry of the vanilla Mayhem card.
    /// </summary>
    internal static class VanillaScreenEdge
    {
        private static ObjectsToSpawn cached;
        private static bool searched;

        public static ObjectsToSpawn Get()
        {
            if (VanillaScreenEdge.searched)
            {
                return VanillaScreenEdge.cached;
            }

            // Set before the lookup, so a missing or failing prefab is tried and warned about only
            // once.
            VanillaScreenEdge.searched = true;
            try
            {
                GameObject mayhem = Resources.Load<GameObject>("0 cards/Mayhem");
                Gun gun = mayhem != null ? mayhem.GetComponent<Gun>() : null;
                if (gun != null
                    && gun.objectsToSpawn != null
                    && gun.objectsToSpawn.Length > 0)
                {
                    VanillaScreenEdge.cached = gun.objectsToSpawn[0];
                }
            }
            catch
            {
                VanillaScreenEdge.cached = null;
            }

            if (VanillaScreenEdge.cached == null)
            {
                Debug.LogWarning("[EvtaLix] Mayhem screen-edge bounce not found; Meat Yeet will only bounce off walls.");
            }
            return VanillaScreenEdge.cached;
        }
    }
}
