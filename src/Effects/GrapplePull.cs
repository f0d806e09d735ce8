using System.Collections.Generic;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>Moves a caught player to a gap in front of the caster,
    /// following the hook's route back around anything between.</summary>
    public class GrapplePull : MonoBehaviour
    {
        /// <summary>
        /// Speed is in units per second. Gap is the distance kept in front of the caster.
        /// </summary>
        public const float Speed = 75f;
        public const float Gap = 2.3f;

        private Player victim;
        private Player owner;
        private bool enemy;
        private float left;
        private float stuckFor;
        private float hold;
        private Vector2 holdAt;
        private Vector2 lastAt;
        private int unsticks;
        private PlayerCollision collide;
        private int next;

        private readonly List<Vector2> route = new List<Vector2>();

        // Runs on the victim's own client: the catch holds them in place
        // first, then they are moved along the hook's route in reverse.
        public static void Begin(Player v, Player o, bool isEnemy, List<Vector2> handPath)
        {
            if (v == null || o == null || !ZenUtil.IsActive(v))
            {
                return;
            }
            // One pull per victim: a new catch replaces a running one.
            GrapplePull existing = v.GetComponent<GrapplePull>();
            if (existing != null)
            {
                Object.Destroy(existing);
            }

            GrapplePull p = v.gameObject.AddComponent<GrapplePull>();
            p.victim = v;
            p.owner = o;
            p.enemy = isEnemy;
            p.collide = v.GetComponent<PlayerCollision>();

            // The rope length the victim is buying back: the hand's route home
            float travel = 0f;
            Vector2 cur = v.transform.position;
            if (handPath != null)
            {
                // The route is stored reversed: route[0] is where the hook caught, and the last
                // entry is the launch point.
                for (int i = handPath.Count - 1; i >= 0; i--)
                {
                    travel += Vector2.Distance(cur, handPath[i]);
                    cur = handPath[i];
                    p.route.Add(handPath[i]);
                }
            }
            // Time allowed for the pull, counted once the hold is over.
            p.left = Mathf.Clamp(travel / GrapplePull.Speed + 0.6f, 0.6f, GrappleHook.MaxPull);
            p.hold = GrappleHook.Hold;
            p.holdAt = v.transform.position;
            p.lastAt = p.holdAt;

            if (isEnemy)
            {
                // Only an enemy catch shakes the screen, in the direction of the pull.
                EffectKit.Shake(((Vector2)o.transform.position - (Vector2)v.transform.position).normalized * 1.2f);
            }
        }

        public static Vector2 Target(Player o, Player v)
        {
            if (o == null)
            {
                // Orphaned: leave them where they are.
                return v != null ? (Vector2)v.transform.position : Vector2.zero;
            }
            Vector2 oc = o.transform.position;
            Vector2 aim = ZenUtil.AimDirection(o);
            // The target sits Gap 2.3 plus half the victim's hit radius along the caster's aim.
            float pull = GrapplePull.Gap + (v != null ? ZenUtil.HitRadius(v) * 0.5f : 0f);
            Vector2 target = oc + aim * pull;

            // Stop short of any ground between the caster and the spot.
            RaycastHit2D block = Physics2D.Linecast(oc, target, ZenUtil.GroundMask);
            if (block.collider != null)
            {
                // Backed off the wall by the victim's hit radius, or by 0.8 with no victim.
                target = block.point - aim * (v != null ? ZenUtil.HitRadius(v) : 0.8f);
            }
            return target;
        }

        private static bool Clear(Vector2 a, Vector2 b)
        {
            // Tests with a circle of radius 0.35, so a gap too narrow for the body does not count
            // as clear.
            return Physics2D.CircleCast(a, 0.35f, b - a, Vector2.Distance(a, b),
                ZenUtil.GroundMask).collider == null;
        }

        private void FixedUpdate()
        {
            if (victim == null || owner == null || !ZenUtil.IsActive(victim) || !ZenUtil.IsActive(owner))
            {
                Finish(false);
                return;
            }
            // The time limit only counts down after the hold.
            if (hold <= 0f)
            {
                left -= Time.fixedDeltaTime;
            }
            // Keep the victim from counting as airborne during the pull.
            try { victim.data.healthHandler.flyingFor = 0f; } catch { }
            // Let the body pass walls for the next couple of frames.
            try { if (collide != null) collide.IgnoreWallForFrames(2); } catch { }

            if (hold > 0f)
            {
                hold -= Time.fixedDeltaTime;
                // Pinned in place with zero velocity, keeping z.
                victim.transform.position = new Vector3(holdAt.x, holdAt.y, victim.transform.position.z);
                ZenUtil.SetVelocity(victim, Vector2.zero);
                lastAt = holdAt;
                return;
            }

            Vector2 at = victim.transform.position;
            Vector2 end = Target(owner, victim);

            // Straight to the target if the way is clear; otherwise to the
            // furthest clear point along the route.
            Vector2 goal;
            bool toEnd = false;
            if (GrapplePull.Clear(at, end))
            {
                goal = end;
                toEnd = true;
            }
            else
            {
                // Scans back from the route's end, nearest the caster, toward next for a clear
                // point, with at most 30 tries. next only ever moves forward.
                int from = route.Count - 1;
                int tried = 0;
                while (from > next && tried < 30 && !GrapplePull.Clear(at, route[from]))
                {
                    from--;
                    tried++;
                }
                if (from > next && tried < 30)
                {
                    next = from;
                }
                // Points within 0.6 units count as reached.
                while (next < route.Count && Vector2.Distance(at, route[next]) < 0.6f)
                {
                    next++;
                }
                if (next >= route.Count)
                {
                    goal = end;
                    toEnd = true;
                }
                else
                {
                    goal = route[next];
                }
            }

            // Stuck on the ground: first skip to the next route point, then
            // place the victim at the goal.
            if (Vector2.Distance(at, lastAt) < GrapplePull.Speed * Time.fixedDeltaTime * 0.15f)
            {
                stuckFor += Time.fixedDeltaTime;
            }
            else
            {
                stuckFor = 0f;
            }
            lastAt = at;
            // After 0.12 s stuck, the first time skips one route point. The next time, or when
            // heading to the end, the victim is teleported to the goal.
            if (stuckFor > 0.12f)
            {
                unsticks++;
                stuckFor = 0f;
                if (!toEnd && unsticks == 1)
                {
                    next++;
                    if (next >= route.Count)
                    {
                        goal = end;
                        toEnd = true;
                    }
                    else
                    {
                        goal = route[next];
                    }
                }
                else
                {
                    Vector2 address = toEnd ? end : goal;
                    ZenUtil.Teleport(victim, address);
                    at = address;
                    if (!toEnd)
                    {
                        next++;
                    }
                    unsticks = 0;
                }
            }

            Vector2 need = goal - at;
            float dist = need.magnitude;
            // Running out of time also counts as landing, so the momentum and the slow still
            // apply.
            if ((toEnd && dist < 0.35f) || left <= 0f)
            {
                // Landed: the gripper's momentum rides along — and the enemy
                // pays in slowness.
                Finish(true);
            }
            else
            {
                // Near the end, it covers 60% of the remaining gap per step. With 1 unit left at
                // 0.02 s, that is 30 units per second.
                float step = toEnd
                    ? Mathf.Min(GrapplePull.Speed, dist / Time.fixedDeltaTime * 0.6f)
                    : GrapplePull.Speed;
                // The floor on dist keeps the division defined.
                ZenUtil.SetVelocity(victim, need / Mathf.Max(0.001f, dist) * step);
            }
        }

        private void Finish(bool landed)
        {
            if (landed && victim != null && owner != null)
            {
                // The victim leaves with half the owner's velocity.
                ZenUtil.SetVelocity(victim, ZenUtil.GetVelocity(owner) * 0.5f);
                if (enemy)
                {
                    // The slow is given only to an enemy that landed.
                    GrappleSlow.Give(victim);
                }
            }
            Destroy(this);
        }
    }
}
