/*
 * Static helpers shared by cards and effects. They cover player lookup, ownership and alive
 * checks, distance-sorted enemy queries, a per-frame bullet list, cached component lookups, aim
 * estimation from mouse or stick, camera-edge queries, and velocity, teleport and damage wrappers.
 * Velocity is read and written through a private "velocity" field using Harmony's Traverse.
 * Several helpers keep static caches that live across rounds and are refreshed on demand.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using ModdingUtils;
using ModdingUtils.Utils;
using Photon.Pun;
using UnityEngine;

namespace EvtaLix.Core
{
    public static class ZenUtil
    {
        /// <summary>
        /// The mask is rebuilt on each access from the "Default" and "IgnorePlayer" layers, and
        /// GroundBelow uses it.
        /// </summary>
        public static int GroundMask => LayerMask.GetMask("Default", "IgnorePlayer");

        public static Player GetPlayer(this int playerId)
        {
            // Returns null when no live entry has this id.
            return PlayerManager.instance.players.FirstOrDefault(p => p != null && p.playerID == playerId);
        }

        public static bool IsMine(this Player player)
        {
            // Offline, every player counts as local. Online, ownership comes from the player's
            // photon view.
            return player != null && (PhotonNetwork.OfflineMode || player.data.view.IsMine);
        }

        public static bool IsActive(this Player player)
        {
            return player != null && PlayerStatus.PlayerAliveAndSimulated(player);
        }

        /// <summary>
        /// This scratch list runs parallel to the result built by Enemies. It is cleared at the
        /// start of every call, so it only holds data for the latest call.
        /// </summary>
        private static readonly List<float> enemyDists = new List<float>(8);

        /// <summary>
        /// Returns opposing-team active players within range, nearest first. The owner and
        /// teammates are left out because they share the owner's team.
        /// </summary>
        public static List<Player> Enemies(this Player owner, Vector2 from, float range = 99999f, bool checkLos = false)
        {
            var result = new List<Player>(4);
            var dists = enemyDists;
            dists.Clear();
            var list = PlayerManager.instance.players;
            // Comparing squared distances avoids a square root. For example, range 10 gives a
            // limit of 100, so d = 81 passes and d = 121 is dropped.
            float range2 = range * range;
            for (int i = 0; i < list.Count; i++)
            {
                Player e = list[i];
                if (e == null || e.teamID == owner.teamID || !IsActive(e)) continue;
                float d = ((Vector2)e.transform.position - from).sqrMagnitude;
                if (d > range2) continue;
                if (checkLos && !PlayerManager.instance.CanSeePlayer(from, e).canSee) continue;

                // This insertion sort keeps both lists ascending. With dists [4, 9] and d = 6,
                // index starts at 2, moves to 1 because 9 > 6, and stops because 4 is not greater.
                // The result is [4, 6, 9]. Equal distances keep the player-list order.
                int index = result.Count;
                while (index > 0 && dists[index - 1] > d) index--;
                result.Insert(index, e);
                dists.Insert(index, d);
            }
            return result;
        }

        public static List<Player> Targets(Player owner, Vector2 from, float range = 99999f, bool checkLos = false)
        {
            // A plain alias for Enemies with the same filters and order.
            return Enemies(owner, from, range, checkLos);
        }

        /// <summary>
        /// Knock adds to the current velocity, Shove replaces it and Warp teleports. Each returns
        /// false only for a null victim.
        /// </summary>
        public static bool Knock(Player victim, Vector2 velocity)
        {
            if (victim == null) return false;
            AddVelocity(victim, velocity);
            return true;
        }

        public static bool Shove(this Player victim, Vector2 velocity)
        {
            if (victim == null) return false;
            SetVelocity(victim, velocity);
            return true;
        }

        public static bool Warp(Player victim, Vector2 position)
        {
            if (victim == null) return false;
            Teleport(victim, position);
            return true;
        }

        private static readonly List<ProjectileHit> bulletCache = new List<ProjectileHit>(64);
        private static int bulletFrame = -1;

        /// <summary>
        /// FindObjectsOfType runs at most once per frame. Later calls in the same frame return the
        /// same list. The list is refilled in place the next frame, so callers should not hold it
        /// across frames.
        /// </summary>
        public static List<ProjectileHit> Bullets()
        {
            if (bulletFrame != Time.frameCount)
            {
                // Starting bulletFrame at -1 makes the first call always fill the list.
                bulletFrame = Time.frameCount;
                bulletCache.Clear();
                bulletCache.AddRange(Object.FindObjectsOfType<ProjectileHit>());
            }
            return bulletCache;
        }

        private static readonly Dictionary<int, MoveTransform> bulletMovers =
            new Dictionary<int, MoveTransform>();

        public static readonly HashSet<int> NoShoot = new HashSet<int>();

        /// <summary>
        /// Looks up the MoveTransform on the bullet, then on its parents, and caches it by instance
        /// id.
        /// </summary>
        public static MoveTransform BulletMover(ProjectileHit ph)
        {
            int id = ph.GetInstanceID();
            // A cached null, or a destroyed component that Unity compares equal to null, falls
            // through to a fresh lookup.
            if (bulletMovers.TryGetValue(id, out MoveTransform cached) && cached != null)
            {
                return cached;
            }

            // Entries for destroyed bullets are never removed one by one, so the whole cache is
            // dropped once it passes 512 entries.
            if (bulletMovers.Count > 512)
            {
                bulletMovers.Clear();
            }

            MoveTransform mover = ph.GetComponent<MoveTransform>();
            if (mover == null)
            {
                mover = ph.GetComponentInParent<MoveTransform>();
            }

            bulletMovers[id] = mover;
            return mover;
        }

        private static readonly Dictionary<int, OutOfBoundsHandler> borders =
            new Dictionary<int, OutOfBoundsHandler>();

        /// <summary>
        /// Finds the OutOfBoundsHandler whose private "data" field is this player's CharacterData,
        /// and caches it by playerID.
        /// </summary>
        public static OutOfBoundsHandler FindBorder(Player p)
        {
            if (p == null) return null;
            if (borders.TryGetValue(p.playerID, out OutOfBoundsHandler cached)
                && cached != null)
            {
                return cached;
            }

            foreach (OutOfBoundsHandler border
                in Object.FindObjectsOfType<OutOfBoundsHandler>())
            {
                CharacterData d = Traverse.Create(border)
                    .Field("data").GetValue<CharacterData>();
                if (d != null && d == p.data)
                {
                    borders[p.playerID] = border;
                    return border;
                }
            }
            // A miss is not cached, so the next call scans the scene again.
            return null;
        }

        public static float BulletDamage(this Player p)
        {
            Gun gun = p.data.weaponHandler.gun;
            // A base of 55 is scaled by both multipliers. For example, damage 0.85 with multiplier
            // 1 gives 46.75.
            return 55f * gun.damage * gun.bulletDamageMultiplier;
        }

        public static IEnumerable<Player> Teammates(Player owner)
        {
            // Active teammates, nearest first. The query is lazy, so it is evaluated again on each
            // enumeration.
            return PlayerManager.instance.players
                .Where(p => p != null && p != owner
                    && p.teamID == owner.teamID && IsActive(p))
                .OrderBy(p => Vector2.Distance(owner.transform.position,
                    p.transform.position));
        }

        public static float HitRadius(this Player p)
        {
            // The scale is floored at 0.6. Scale 1 gives 0.9 and scale 0.3 gives 0.54.
            return 0.9f * Mathf.Max(0.6f, p.transform.localScale.x);
        }

        public static Vector2 AimPoint(this Player player)
        {
            // The mouse position is used only when TryMouseWorld judges it to match the aim.
            // Otherwise the point is 10 units along the aim direction.
            Vector2 origin = player.transform.position;
            if (TryMouseWorld(player, out Vector2 mouseWorld))
            {
                return mouseWorld;
            }

            return origin + AimDirection(player) * 10f;
        }

        public static Vector2 AimDirection(this Player player)
        {
            // An aim shorter than 0.1 units (squared length under 0.01) falls back to facing right
            // before normalizing.
            Vector2 dir = player.data.aimDirection;
            if (dir.sqrMagnitude < 0.01f)
            {
                dir = Vector2.right;
            }
            dir.Normalize();
            return dir;
        }

        public static bool UsesMouse(this Player player)
        {
            return TryMouseWorld(player, out _);
        }

        /// <summary>
        /// Guesses whether the player aims with the mouse by checking whether the cursor agrees
        /// with the player's aim direction.
        /// </summary>
        private static bool TryMouseWorld(Player player, out Vector2 mouseWorld)
        {
            mouseWorld = Vector2.zero;
            if (MainCam.instance == null || MainCam.instance.cam == null)
            {
                return false;
            }

            Vector3 mp = Input.mousePosition;
            Vector3 world = MainCam.instance.cam.ScreenToWorldPoint(mp);
            mouseWorld = new Vector2(world.x, world.y);
            Vector2 toMouse = mouseWorld - (Vector2)player.transform.position;
            // A cursor within 0.5 units of the player (squared 0.25) counts as a match because its
            // angle is unreliable there.
            if (toMouse.sqrMagnitude < 0.25f)
            {
                return true;
            }

            // Otherwise the cursor must lie within 20 degrees of the aim direction.
            return Vector2.Angle(AimDirection(player), toMouse) < 20f;
        }

        public static bool ScreenBounds(out Vector2 min, out Vector2 max)
        {
            min = max = Vector2.zero;
            if (MainCam.instance == null || MainCam.instance.cam == null)
            {
                return false;
            }

            Camera cam = MainCam.instance.cam;
            // The viewport corners are projected at a depth equal to the camera's absolute z.
            // Taking the min and max makes the result independent of corner order.
            float z = Mathf.Abs(cam.transform.position.z);
            Vector3 a = cam.ViewportToWorldPoint(new Vector3(0f, 0f, z));
            Vector3 b = cam.ViewportToWorldPoint(new Vector3(1f, 1f, z));
            min = new Vector2(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y));
            max = new Vector2(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
            return true;
        }

        public static Vector2 NearestBorderDirection(Vector2 p)
        {
            if (!ScreenBounds(out Vector2 mn, out Vector2 mx))
            {
                return Vector2.down;
            }

            // l, r, b and t are the distances from p to each screen edge. For example, p = (1, 1)
            // inside (-10, -5) to (10, 5) gives 11, 9, 6 and 4, so the result is up.
            float l = p.x - mn.x, r = mx.x - p.x, b = p.y - mn.y, t = mx.y - p.y;
            float min = Mathf.Min(Mathf.Min(l, r), Mathf.Min(b, t));
            // Ties are broken in the order left, right, up, down.
            if (min == l) return Vector2.left;
            if (min == r) return Vector2.right;
            if (min == t) return Vector2.up;
            return Vector2.down;
        }

        public static float NearestSideWall(Vector2 p)
        {
            if (!ScreenBounds(out Vector2 mn, out Vector2 mx))
            {
                // Without a camera, the sign of x around 0 decides the side. A tie in distance
                // picks the left wall.
                return p.x < 0f ? -1f : 1f;
            }

            return p.x - mn.x <= mx.x - p.x ? -1f : 1f;
        }

        public static void ReviveAt(Player p, Vector2 at, float healthFraction)
        {
            // Only a dead player is revived. A live player is left untouched.
            if (p == null || !p.data.dead)
            {
                return;
            }

            p.data.healthHandler.Revive(false);
            Teleport(p, at);
            // Health is set after Revive and Teleport, so this value is the last one written. It
            // is a fraction of max health but never below 1. For example, max 100 with fraction
            // 0.005 gives 0.5, which is raised to 1.
            p.data.health = Mathf.Max(1f, p.data.maxHealth * healthFraction);
        }

        public static void AddVelocity(this Player player, Vector2 velocity)
        {
            // This reads and writes the private velocity field of playerVel, so other code sees
            // the change at once.
            var t = Traverse.Create(player.data.playerVel).Field("velocity");
            t.SetValue(t.GetValue<Vector2>() + velocity);
        }

        public static Vector2 GetVelocity(this Player player)
        {
            return Traverse.Create(player.data.playerVel).Field("velocity")
                .GetValue<Vector2>();
        }

        public static void SetVelocity(this Player player, Vector2 velocity)
        {
            Traverse.Create(player.data.playerVel).Field("velocity").SetValue(velocity);
        }

        public static void Teleport(this Player player, Vector2 position)
        {
            PlayerCollision col = player.GetComponentInParent<PlayerCollision>();
            // The PlayerCollision found in a parent is told to ignore walls for 2 frames before
            // the move.
            if (col != null) col.IgnoreWallForFrames(2);
            player.transform.position = new Vector3(
                position.x, position.y, player.transform.position.z);
            // The player's z is kept, and velocity is zeroed so no momentum carries over.
            SetVelocity(player, Vector2.zero);
        }

        public static Vector2 GroundBelow(Vector2 from, float maxDistance = 30f)
        {
            RaycastHit2D hit = Physics2D.Raycast(from, Vector2.down, maxDistance, GroundMask);
            // A miss returns the start point unchanged, which looks the same as a hit at the
            // start.
            return hit.collider != null ? hit.point : from;
        }

        public static void Damage(this Player attacker, Player victim, float amount, Vector2 direction)
        {
            // A near-zero direction is replaced by up, so normalizing never works on a zero
            // vector.
            if (direction.sqrMagnitude < 0.001f)
            {
                direction = Vector2.up;
            }

            // The damage vector is the direction scaled to the given amount, with the attacker's
            // gun object as the source.
            victim.data.healthHandler.CallTakeDamage(
                direction.normalized * amount, victim.transform.position,
                attacker.data.weaponHandler.gun.gameObject, attacker, true);
        }

        public static void Poison(Player attacker, Player victim,
            float totalDamage, float duration)
        {
            // This overload supplies a fixed green color.
            Poison(attacker, victim, totalDamage, duration,
                new Color(0.45f, 1f, 0.2f, 1f));
        }

        public static void Poison(Player attacker, Player victim,
            float totalDamage, float duration, Color color)
        {
            // The total damage is passed as an upward vector, with the given duration and 0.25 as
            // the following argument.
            victim.data.healthHandler.TakeDamageOverTime(
                Vector2.up * totalDamage, victim.transform.position,
                duration, 0.25f, color,
                attacker.data.weaponHandler.gun.gameObject,
                attacker, true);
        }

        public static void Slow(Player victim, float amount)
        {
            victim.data.stats.RPCA_AddSlow(amount, false);
        }

        public static T GetEffect<T>(this Player player) where T : Component
        {
            // A null player returns null. Otherwise the search includes the player and its
            // children.
            return player != null ? player.GetComponentInChildren<T>() : null;
        }
    }
}
