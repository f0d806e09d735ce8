/*
 * Runs a damaging snake that crawls from a spawn point in a square-wave zigzag: forward, to one
 * side, forward, then to the other side. Every turn or bounce is stored as a corner. Spawn keeps
 * at most MaxSnakes snakes per owner and destroys the oldest first. Each frame Update checks the
 * lifetime, then Move advances the head and bounces it off walls and screen edges, and Draw
 * rebuilds the two line renderers and the head sprite. On the owner's client only, Bite damages
 * enemies touching the head or the body polyline. Each enemy player, and each wall collider passed
 * to HitMapObject, is hit at most once per RehitDelay.
 */
using System.Collections.Generic;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    public class SnakeFx : MonoBehaviour
    {
        internal static readonly Color Green = new Color(0.16f, 0.45f, 0.18f, 1f);
        internal static readonly Color Dark = new Color(0.05f, 0.14f, 0.06f, 1f);

        public const float Life = 3f;
        public const float ForwardLength = 1.2f;
        public const float SideLength = 0.8f;
        /// <summary>
        /// Body contact deals this fraction of the bite damage; extra copies raise it to 0.65.
        /// </summary>
        public const float BodyDamage = 0.5f;

        public const int MaxSnakes = 2;
        public const float HeadRadius = 0.45f;
        public const float BodyRadius = 0.07f;
        public const float BodyHitRadius = 0.2f;
        public const float RehitDelay = 0.45f;

        /// <summary>
        /// Live snakes per owner playerID, oldest first. Entries are removed in OnDestroy.
        /// </summary>
        private static readonly Dictionary<int, List<SnakeFx>> current = new Dictionary<int, List<SnakeFx>>();

        public static void Spawn(Player owner, Vector2 at, Vector2 aim, float speed, float damage, bool extraCopy)
        {
            List<SnakeFx> mine;
            if (!current.TryGetValue(owner.playerID, out mine)) current[owner.playerID] = mine = new List<SnakeFx>();
            // Destroyed snakes are purged first so they do not count toward the cap.
            mine.RemoveAll(delegate (SnakeFx x) { return x == null; });
            // Example: with two live snakes, the oldest is destroyed so the new snake brings the
            // count back to two.
            while (mine.Count >= MaxSnakes)
            {
                SnakeFx oldest = mine[0];
                mine.RemoveAt(0);
                if (oldest != null) Destroy(oldest.gameObject);
            }

            GameObject go = new GameObject("Zen_Snake");
            go.transform.SetParent(ZenSprites.Root, false);
            SnakeFx s = go.AddComponent<SnakeFx>();
            s.Init(owner, at, aim, speed, damage);
            if (extraCopy) { s.life = 4.5f; s.bodyDamage = 0.65f; }
            mine.Add(s);
        }

        private float life = Life;
        private float bodyDamage = BodyDamage;
        /// <summary>
        /// Last hit time per wall collider instance ID, keeping a collider from being hit
        /// repeatedly while the head rests against it.
        /// </summary>
        private readonly Dictionary<int, float> boxHit = new Dictionary<int, float>();
        private Player owner;
        private float damage;
        private float speed;
        private float age;

        private readonly List<Vector2> corners = new List<Vector2>();
        private float segLeft;
        /// <summary>
        /// Chooses which side the zigzag swings to; a bounce during a side segment flips it.
        /// </summary>
        private float sideSign = 1f;
        private Vector2 head;
        private Vector2 forward;
        private Vector2 dir;
        /// <summary>
        /// Phase 0 and phase 2 move forward, phase 1 moves to the sideSign side, and phase 3 moves
        /// to the opposite side.
        /// </summary>
        private int phase;

        private LineRenderer outline;
        private LineRenderer body;
        private SpriteRenderer headSprite;

        private readonly Dictionary<int, float> lastHit = new Dictionary<int, float>();

        private void Init(Player o, Vector2 at, Vector2 aim, float spd, float dmg)
        {
            owner = o;
            head = at;
            speed = spd;
            damage = dmg;
            // A near-zero aim falls back to moving right, avoiding a zero direction.
            forward = aim.sqrMagnitude > 0.01f ? aim.normalized : Vector2.right;
            dir = forward;
            phase = 0;
            // The first forward run is 0.72, shorter than ForwardLength.
            segLeft = 0.72f;
            corners.Add(at);
            outline = MakeLine("Zen_SnakeOutline", Dark, BodyHitRadius, 15);
            body = MakeLine("Zen_SnakeBody", Green, BodyRadius * 2f, 16);
            headSprite = ZenSprites.MakeSprite("Zen_SnakeHead", ZenSprites.Load("Spr_SnakeHead.png", 1.3f), at,
                Color.white, 17);
            // worldPositionStays true keeps the sprite at the spawn point rather than
            // reinterpreting it as a local offset.
            headSprite.transform.SetParent(transform, true);
            ZenCleanup.OnReset += Kill;
        }

        private LineRenderer MakeLine(string name, Color c, float width, int order)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(transform, false);
            LineRenderer lr = go.AddComponent<LineRenderer>();
            lr.material = ZenSprites.LineMaterial;
            lr.useWorldSpace = true;
            lr.startWidth = width;
            lr.endWidth = width;
            lr.startColor = c;
            lr.endColor = c;
            lr.numCapVertices = 4;
            lr.sortingLayerName = "MostFront";
            lr.sortingOrder = order;
            return lr;
        }

        private void OnDestroy()
        {
            ZenCleanup.OnReset -= Kill;
            List<SnakeFx> mine;
            if (owner != null && current.TryGetValue(owner.playerID, out mine)) mine.Remove(this);
        }

        private void Kill()
        {
            if (this != null) { Destroy(gameObject); }
        }

        private void Update()
        {
            // The snake dies as soon as its owner is gone or inactive.
            if (owner == null || !ZenUtil.IsActive(owner))
            {
                Destroy(gameObject);
                return;
            }
            float dt = Time.deltaTime;
            age += dt;
            if (age > life)
            {
                ZenFx.Puff(head, Green, 10, 4f, 0.15f, 0.4f);
                Destroy(gameObject);
                return;
            }
            Move(speed * dt);
            Draw();
            // Hit checks run only on the owner's client.
            if (ZenUtil.IsMine(owner)) Bite();
        }

        private void Move(float dist)
        {
            const float headR = HeadRadius;
            int guard = 0;
            // Caps the loop at eight steps per frame; any distance still left after that is
            // dropped.
            while (dist > 0.0001f && guard++ < 8)
            {
                float step = Mathf.Min(dist, segLeft);
                // The ray reaches one head radius past the step, so the head stops HeadRadius
                // short of a wall.
                RaycastHit2D wall = Physics2D.Raycast(head, dir, step + headR, ZenUtil.GroundMask);
                // Colliders belonging to players are not treated as walls; Bite handles players
                // instead.
                bool hitWall = wall.collider != null && wall.collider.GetComponentInParent<Player>() == null;
                if (hitWall) HitMapObject(wall);
                bool offEdge = OutsideScreen(head + dir * (step + headR));
                if (hitWall || offEdge)
                {
                    // Against a wall the head moves up to its edge; at the screen edge it does not
                    // move before reversing.
                    float advance = hitWall ? Mathf.Max(0f, wall.distance - headR) : 0f;
                    head += dir * advance;
                    dist -= advance;
                    corners.Add(head);
                    // In a side segment the snake flips sideSign together with dir, so phase 3
                    // stays consistent. In a forward segment it reverses forward, which also
                    // reverses perp and therefore mirrors later side segments.
                    if (phase == 1 || phase == 3) { sideSign = -sideSign; dir = -dir; }
                    else { forward = -forward; dir = forward; }
                    // The interrupted segment restarts at full length in the new direction, and
                    // the phase is unchanged.
                    segLeft = (phase == 0 || phase == 2) ? ForwardLength : SideLength;
                    // When no progress was made, 0.05 of the distance is consumed so repeated
                    // bounces eventually use up the step.
                    if (advance <= 0.0001f) dist -= 0.05f;
                    continue;
                }
                head += dir * step;
                dist -= step;
                segLeft -= step;
                if (segLeft <= 0.0001f) Turn();
            }
        }

        private void HitMapObject(RaycastHit2D wall)
        {
            Collider2D col = wall.collider;
            int id = col.GetInstanceID();
            float last;
            // At most one hit per collider every RehitDelay seconds.
            if (boxHit.TryGetValue(id, out last) && Time.time - last < RehitDelay) return;
            boxHit[id] = Time.time;

            Rigidbody2D rb = col.attachedRigidbody;
            // Every hit adds 8 units per second of velocity along the snake's direction to a
            // physics body.
            if (rb != null) rb.velocity += dir * 8f;

            Damagable d = col.GetComponentInParent<Damagable>();
            // Damagables under a player are skipped here; players only take damage through Bite.
            if (d == null || d.GetComponentInParent<Player>() != null) return;
            Vector2 hitForce = dir * damage;
            DamagableEvent ev = d as DamagableEvent;
            // Damagables with networked damage are hit only from the owner's client through
            // CallTakeDamage. Others take damage locally on every client running the snake.
            if (ev != null && ev.networkedDamage)
            {
                if (ZenUtil.IsMine(owner))
                    d.CallTakeDamage(hitForce, wall.point, owner.data.weaponHandler.gun.gameObject, owner, true);
            }
            else d.TakeDamage(hitForce, wall.point, SnakeFx.Green, owner.data.weaponHandler.gun.gameObject, owner, true, false);

            ZenFx.Burst(wall.point, Green, BodyHitRadius, ForwardLength, BodyHitRadius);
        }

        private void Turn()
        {
            corners.Add(head);
            phase = (phase + 1) % 4;
            // perp is forward rotated 90 degrees counter-clockwise. For example, forward (1,0)
            // gives perp (0,1), so with sideSign 1 the path runs right, up, right, down.
            Vector2 perp = new Vector2(-forward.y, forward.x);
            if (phase == 0 || phase == 2)
            {
                dir = forward;
                segLeft = ForwardLength;
            }
            else
            {
                dir = perp * (phase == 1 ? sideSign : -sideSign);
                segLeft = SideLength;
            }
        }

        private static bool OutsideScreen(Vector2 p)
        {
            Vector2 min, max;
            // Without screen bounds no point counts as outside, so only walls cause bounces.
            if (!ZenUtil.ScreenBounds(out min, out max)) return false;
            return p.x < min.x || p.x > max.x || p.y < min.y || p.y > max.y;
        }

        private void Draw()
        {
            // One point per corner, plus the current head as the last point.
            int n = corners.Count + 1;
            outline.positionCount = n;
            body.positionCount = n;
            for (int i = 0; i < corners.Count; i++)
            {
                outline.SetPosition(i, corners[i]);
                body.SetPosition(i, corners[i]);
            }
            outline.SetPosition(n - 1, head);
            body.SetPosition(n - 1, head);

            // Alpha stays 1 until the last 0.4 seconds. For example, with life 3 and age 2.8, fade
            // is 0.5.
            float fade = Mathf.Clamp01((life - age) / 0.4f);
            body.startColor = body.endColor = new Color(Green.r, Green.g, Green.b, fade);
            outline.startColor = outline.endColor = new Color(Dark.r, Dark.g, Dark.b, fade);

            headSprite.transform.position = head;
            // 57.29578 converts radians to degrees.
            float ang = Mathf.Atan2(dir.y, dir.x) * 57.29578f;
            headSprite.transform.rotation = Quaternion.Euler(0f, 0f, ang);
            // The sprite is mirrored vertically when moving left so it does not appear upside
            // down.
            headSprite.transform.localScale = new Vector3(1f, dir.x < -0.1f ? -1f : 1f, 1f);
            headSprite.color = new Color(1f, 1f, 1f, fade);
        }

        private void Bite()
        {
            foreach (Player p in PlayerManager.instance.players)
            {
                if (p == null || p.teamID == owner.teamID || !ZenUtil.IsActive(p)) continue;
                float last;
                if (lastHit.TryGetValue(p.playerID, out last) && Time.time - last < RehitDelay) continue;
                Vector2 pp = p.transform.position;
                float pr = ZenUtil.HitRadius(p);
                // A head bite takes priority, and continue stops the same player also taking body
                // damage in that pass.
                if (Vector2.Distance(pp, head) <= pr + HeadRadius)
                {
                    lastHit[p.playerID] = Time.time;
                    ZenUtil.Damage(owner, p, damage, dir);
                    ZenFx.Burst(head, Green, 0.3f, 1.8f, BodyHitRadius);
                    continue;
                }
                if (NearBody(pp, pr + BodyHitRadius))
                {
                    lastHit[p.playerID] = Time.time;
                    // Body contact knocks the player upward rather than along the snake's
                    // direction.
                    ZenUtil.Damage(owner, p, damage * bodyDamage, Vector2.up);
                }
            }
        }

        /// <summary>
        /// Checks each segment between consecutive corners, with the final segment ending at the
        /// head.
        /// </summary>
        private bool NearBody(Vector2 p, float r)
        {
            Vector2 a = corners[0];
            for (int i = 1; i <= corners.Count; i++)
            {
                Vector2 b = i < corners.Count ? corners[i] : head;
                if (DistToSegment(p, a, b) <= r) return true;
                a = b;
            }
            return false;
        }

        private static float DistToSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float len = ab.sqrMagnitude;
            // A zero-length segment collapses to a point, which also avoids dividing by zero.
            if (len < 0.0001f) return Vector2.Distance(p, a);
            // t projects p onto the segment, clamped to the segment so the nearest point lies
            // between a and b.
            float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / len);
            return Vector2.Distance(p, a + ab * t);
        }
    }
}
