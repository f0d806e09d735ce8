using System.Reflection;
using HarmonyLib;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace EvtaLix.Core
{
    // Shared plumbing for the bullet-behaviour cards.
    public class CopyTag : MonoBehaviour
    {
        /// <summary>
        /// 0 means untagged; the other values are the BulletCopy constants.
        /// </summary>
        public int kind;
    }

    public class PetMarker : MonoBehaviour
    {
    }

    // Spawns a copy of the shooter's bullet and remembers which kind of copy it is.
    public static class BulletCopy
    {
        // kind per viewID with the time it was recorded; the queue keeps insertion order so old entries get evicted
        static readonly System.Collections.Generic.Dictionary<int, System.Collections.Generic.KeyValuePair<int, float>> kinds
            = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.KeyValuePair<int, float>>();
        /// <summary>
        /// Holds viewIDs in the order first marked; once it exceeds 400, the oldest are dropped
        /// from kinds.
        /// </summary>
        static readonly System.Collections.Generic.Queue<int> order = new System.Collections.Generic.Queue<int>();

        // kind values: 1 = split, 2 = merge, 3 = cross
        public const int Split = 1, Merge = 2, Cross = 3;

        static MethodInfo offlineInit;

        // Offline the bullet is set up through the engine's offline init, called by reflection.
        // Online the kind is recorded per viewID on every client, then the bullet is initialised on all clients.
        public static GameObject Fire(Player shooter, Vector2 pos, Vector2 dir, float damageMult, int kind)
        {
            // Only the local owner spawns copies; every other client gets null.
            if (shooter == null || !ZenUtil.IsMine(shooter)) return null;

            var gun = shooter.data != null && shooter.data.weaponHandler != null ? shooter.data.weaponHandler.gun : null;
            if (gun == null || gun.projectiles == null || gun.projectiles.Length == 0
                || gun.projectiles[0].objectToSpawn == null) return null;
            // A near-zero direction would normalise to zero, so it falls back to right.
            if (dir.sqrMagnitude < 0.0001f) dir = Vector2.right;
            dir = dir.normalized;

            GameObject bullet = null;
            try
            {
                bullet = PhotonNetwork.Instantiate(gun.projectiles[0].objectToSpawn.name, pos,
                    Quaternion.LookRotation(new Vector3(dir.x, dir.y, 0f)));
                if (bullet == null) return null;
                var pv = bullet.GetComponent<PhotonView>();
                int vid = pv != null ? pv.ViewID : 0;

                // A bullet without a PhotonView has viewID 0, which Mark ignores, so its kind is
                // never recorded.
                if (PhotonNetwork.OfflineMode || pv == null)
                {
                    Mark(vid, kind);
                    var init = bullet.GetComponent<ProjectileInit>();
                    if (offlineInit == null)
                        offlineInit = AccessTools.Method(typeof(ProjectileInit), "OFFLINE_Init_noAmmoUse");
                    offlineInit?.Invoke(init, new object[] { shooter.playerID, 1, damageMult, Random.Range(0f, 1f) });
                }
                else
                {
                    // The kind is stored here and sent to the others before the init RPC goes out.
                    Mark(vid, kind);
                    NetworkingManager.RPC_Others(typeof(BulletCopy), nameof(RPCA_Mark), vid, kind);
                    pv.RPC("RPCA_Init_noAmmoUse", RpcTarget.All,
                        shooter.data.view.OwnerActorNr, 1, damageMult, Random.Range(0f, 1f));
                }
            }
            catch (System.Exception e) { Debug.LogWarning("[EvtaLix] BulletCopy failed: " + e.Message); }

            // A bullet instantiated before an exception is still returned.
            return bullet;
        }

        /// <summary>
        /// The result is cached in a CopyTag, so the registry is read at most once per bullet. The
        /// entry is consumed, and entries older than 4 seconds yield 0.
        /// </summary>
        public static int Kind(GameObject bullet)
        {
            if (bullet == null) return 0;
            var t = bullet.GetComponent<CopyTag>();
            if (t != null) return t.kind;
            int kind = 0;
            var pv = bullet.GetComponent<PhotonView>();
            if (pv != null && pv.ViewID != 0 && kinds.TryGetValue(pv.ViewID, out var k) && Time.time - k.Value < 4f)
            { kind = k.Key; kinds.Remove(pv.ViewID); }
            bullet.AddComponent<CopyTag>().kind = kind;
            return kind;
        }

        // Remove a bullet we spawned: a local destroy offline, a network destroy online.
        public static void Remove(Player shooter, GameObject bullet)
        {
            // Only the owner may remove; if the network destroy throws, the bullet is destroyed
            // locally instead.
            if (bullet == null || !ZenUtil.IsMine(shooter)) return;
            try
            {
                if (PhotonNetwork.OfflineMode) Object.Destroy(bullet);
                else PhotonNetwork.Destroy(bullet);
            }
            catch { Object.Destroy(bullet); }
        }

        [UnboundRPC]
        static void RPCA_Mark(int viewId, int kind) { Mark(viewId, kind); }

        static void Mark(int viewId, int kind)
        {
            // ViewID 0 means no network identity and is never stored.
            if (viewId == 0) return;
            // Re-marking refreshes the kind and time without a second queue entry.
            if (!kinds.ContainsKey(viewId)) order.Enqueue(viewId);
            kinds[viewId] = new System.Collections.Generic.KeyValuePair<int, float>(kind, Time.time);
            while (order.Count > 400) kinds.Remove(order.Dequeue());
        }
    }

    // Behaviour script that rides on a bullet; each mod gets one parent prefab — see BulletTemplates.
    public abstract class BulletMod : MonoBehaviour
    {
        protected MoveTransform move;
        protected Player shooter;
        protected int Copies { get; private set; } = 1;
        protected UnityEngine.GameObject bullet;

        protected float age;
        protected float startSpeed;
        protected bool Live { get; private set; }

        /// <summary>
        /// Stays not Live, and no hook runs, when no mover or shooter is found.
        /// </summary>
        protected virtual void Start()
        {
            if (transform.parent == null) return; // prefab-only copy, never becomes a bullet
            move = GetComponentInParent<MoveTransform>();
            var sa = GetComponentInParent<SpawnedAttack>();
            shooter = sa != null ? sa.spawner : null;
            if (shooter == null)
            {
                var ph = GetComponentInParent<ProjectileHit>();
                if (ph != null) shooter = ph.ownPlayer;
            }
            if (move == null || shooter == null) return;
            bullet = move.transform.root.gameObject;

            // Includes inactive children, so every instance of this mod type on the bullet is
            // counted.
            var tagged = bullet.GetComponentsInChildren(GetType(), true);
            if (tagged.Length > 1 && tagged[0] != this) return; // another copy of the same card on this bullet claimed it
            // Two copies of the card give Copies = 2 on the one running instance.
            Copies = Mathf.Max(1, tagged.Length);

            // Floor of 15 gives a slow or stopped bullet a usable reference speed.
            startSpeed = Mathf.Max(15f, move.velocity.magnitude);

            Live = true;
            OnBulletStart();
        }

        protected virtual void Update()
        {
            if (!Live) return;
            if (bullet == null) { Live = false; return; }
            age += Time.deltaTime;
            OnBulletUpdate();
        }

        protected virtual void OnBulletStart() { }
        protected virtual void OnBulletUpdate() { }

        // Direction the bullet is actually travelling, falling back to the shooter's aim.
        protected Vector2 AimedDirection()
        {
            Vector2 v = move.velocity;
            Vector2 aim = ZenUtil.AimDirection(shooter);
            // Below 0.1 units per second the velocity is too small to give a direction.
            if (v.sqrMagnitude < 0.01f) return aim;
            Vector2 vd = v.normalized;
            // Snap small deviations to the aim; larger ones are genuine deflections.
            return Mathf.Abs(Vector2.SignedAngle(aim, vd)) <= 10f ? aim : vd;
        }

        // Projects a point onto the shooter's aim line, unless the direction deviates from the aim.
        protected Vector2 OntoAimLine(Vector2 p, Vector2 dir)
        {
            Vector2 a = ZenUtil.AimDirection(shooter);
            if (Vector2.Angle(a, dir) > 1f) return p; // a genuine deflection off the shot
            var sp = shooter.transform.position;
            // Example: shooter at (0,0), aim (1,0) and p (5,0.3) give (5,0).
            return (Vector2)sp + a * Vector2.Dot(p - (Vector2)sp, a);
        }

        // What the player is actually aiming at. While the bullet flies along the aim, a local mouse
        // player's cursor direction from the shot's origin is used; otherwise the bullet's own direction.
        protected Vector2 CrosshairDirection()
        {
            Vector2 v = AimedDirection();
            Vector2 a = ZenUtil.AimDirection(shooter);
            // Tolerances are 10° in AimedDirection and 0.5° here; beyond them the bullet counts as
            // deflected.
            if (Vector2.Angle(v, a) > 0.5f) return v;
            if (ZenUtil.IsMine(shooter) && ZenUtil.UsesMouse(shooter))
            {
                // Read from the origin, not the player.
                Vector2 cross = ZenUtil.AimPoint(shooter) - EvtaLix.Effects.ExtendoArmo.Origin(shooter);
                // The cursor must be over 0.5 units from the origin and ahead along the aim;
                // otherwise the aim is used.
                if (cross.sqrMagnitude > 0.25f && Vector2.Dot(cross, a) > 0f) return cross.normalized;
            }
            return a;
        }

        // Move the bullet to the same point on a different line through the shot's origin,
        // keeping how far along it has travelled.
        protected void SnapToLine(Vector2 dir)
        {
            if (bullet == null || shooter == null) return;
            var t = bullet.transform;
            Vector2 sp = EvtaLix.Effects.ExtendoArmo.Origin(shooter);
            Vector2 p = t.position;
            // Negative projections clamp to 0, so a point behind the origin lands on it; z is
            // kept.
            Vector2 newPos = sp + dir * Mathf.Max(0f, Vector2.Dot(p - sp, dir));
            t.position = new Vector3(newPos.x, newPos.y, t.position.z);
        }

        // Gives the bullet's collisions effectively endless health and takes their layers out of the trail's mask.
        protected void MakeUnbreakable()
        {
            foreach (var pc in bullet.GetComponentsInChildren<ProjectileCollision>(true))
            {
                pc.health = 1e9f;
                var trail = bullet.GetComponentInChildren<RayCastTrail>();
                // Clears that collider's layer bit in the first trail found; layer 10 clears 1024.
                if (trail != null) trail.mask &= ~(1 << pc.gameObject.layer);
            }
        }

        // Some bullets carry a RemoveAfterSeconds that would swallow the copy mid-flight.
        protected void KeepAlive()
        {
            var ras = bullet.GetComponentInChildren<RemoveAfterSeconds>();
            if (ras != null) ras.enabled = false;
        }

        protected void Kill()
        {
            // Cleared first so Update stops even though Unity destroys the object only at frame
            // end.
            Live = false;
            if (bullet != null) Object.Destroy(bullet);
        }

        // Hide the bullet's own visuals, except under a kept child.
        protected void HideDefaultVisuals(Transform keep)
        {
            // Only active renderers are found; a null keep hides them all.
            foreach (var r in bullet.GetComponentsInChildren<Renderer>())
                if (keep == null || !r.transform.IsChildOf(keep)) r.enabled = false;
        }
    }

    // One cached prefab per mod type, handed to the gun as an ObjectsToSpawn.
    public static class BulletTemplates
    {
        static readonly System.Collections.Generic.Dictionary<System.Type, GameObject> templates
            = new System.Collections.Generic.Dictionary<System.Type, GameObject>();

        public static GameObject Get<T>() where T : BulletMod
        {
            // A destroyed template compares equal to null and is rebuilt.
            if (templates.TryGetValue(typeof(T), out var t) && t != null) return t;
            // Made without a parent, so the template's own BulletMod.Start returns at its parent
            // check.
            t = new GameObject("Zen_" + typeof(T).Name, typeof(T));
            Object.DontDestroyOnLoad(t);
            t.transform.position = new Vector3(0f, 100000f, 0f); // parked until a copy is instantiated
            templates[typeof(T)] = t;
            return t;
        }

        public static ObjectsToSpawn Spawn<T>() where T : BulletMod
        {
            return new ObjectsToSpawn { AddToProjectile = Get<T>() };
        }
    }
}
