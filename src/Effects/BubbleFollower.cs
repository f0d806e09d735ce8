/*
 * Moves one bubble of a trail along a recorded list of time and position pairs, starting after its
 * own delay. While the path still has points it interpolates between them. At the last point it
 * waits until SourceDone is called, then flies free with a velocity and bend estimated from the
 * last three points. Once free it pops on terrain; on every client it pops when it touches an
 * enemy, but only the owner's client deals damage and calls BubbleRound.Pop. A five second limit
 * from spawn pops it if nothing else does.
 */
using System.Collections.Generic;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // One trail bubble: follows its recorded path, holds its point until the source is done,
    // then keeps the source's last velocity.
    public class BubbleFollower : MonoBehaviour
    {
        private Player owner;
        /// <summary>
        /// Keys are times since launch and values are positions; the lookup in Update assumes the
        /// keys rise.
        /// </summary>
        private List<KeyValuePair<float, Vector2>> path;
        private float delay, damage;
        private float t;
        private int idx;
        private bool sourceDone, free, shown;
        private Vector2 vel, accel;
        private SpriteRenderer sr;

        public void Init(Player o, List<KeyValuePair<float, Vector2>> p, float d, float dmg, SpriteRenderer r)
        {
            owner = o; path = p; delay = d; damage = dmg; sr = r;
            // The bubble stays hidden until its delay elapses.
            sr.enabled = false;
            ZenCleanup.OnReset += Kill;
        }

        private void OnDestroy() => ZenCleanup.OnReset -= Kill;
        private void Kill() { if (this != null) Destroy(gameObject); }

        internal void SourceDone() => sourceDone = true;

        private void Update()
        {
            if (owner == null) { Destroy(gameObject); return; }
            float dt = Time.deltaTime;
            t += dt;
            // Local time on the path; the path's keys are compared against this, not against t.
            float lt = t - delay;
            if (lt < 0f) return; // not launched yet

            if (!shown) { shown = true; sr.enabled = true; }
            // The ceiling counts from spawn, delay included.
            if (t > 5f) { Pop(); return; } // safety ceiling

            Vector2 start = transform.position;
            Vector2 next;
            if (!free)
            {
                while (idx < path.Count - 1 && path[idx + 1].Key <= lt) idx++;
                if (idx >= path.Count - 1)
                {
                    // Returning here also skips the enemy check, so a waiting bubble cannot hit
                    // anyone.
                    if (!sourceDone) return; // hold still; source still owns us
                    // Path is used up: inherit the last velocity and continue.
                    // Acceleration stores the change in slope between the
                    // last two segments so the bubble keeps bending smoothly.
                    free = true;
                    int n = path.Count;
                    if (n >= 3)
                    {
                        float d2 = Mathf.Max(0.001f, path[n - 1].Key - path[n - 2].Key);
                        float d1 = Mathf.Max(0.001f, path[n - 2].Key - path[n - 3].Key);
                        Vector2 slope2 = (path[n - 1].Value - path[n - 2].Value) / d2;
                        Vector2 slope1 = (path[n - 2].Value - path[n - 3].Value) / d1;
                        vel = slope2;
                        // Example: points at times 0, 0.1 and 0.2 at (0,0), (1,0) and (2,1) give
                        // slopes (10,0) then (10,10), so accel is (0,10) / 0.1 = (0,100), clamped
                        // to length 80.
                        accel = (slope2 - slope1) / Mathf.Max(0.001f, (d1 + d2) * 0.5f);
                        accel = Vector2.ClampMagnitude(accel, 80f);
                    }
                    else vel = Vector2.zero;
                    next = start + vel * dt;
                }
                else
                {
                    var a = path[idx];
                    var b = path[idx + 1];
                    // Fraction through the current segment; the tiny minimum avoids dividing by
                    // zero when two points share a time.
                    float f = Mathf.Clamp01((lt - a.Key) / Mathf.Max(0.0001f, b.Key - a.Key));
                    next = Vector2.Lerp(a.Value, b.Value, f);
                }
            }
            else
            {
                vel += accel * dt;
                next = start + vel * dt;
            }

            // Pop on terrain only once free; while on the path it follows the source.
            if (free)
            {
                Vector2 step = next - start;
                if (step.sqrMagnitude > 0.0001f && Physics2D.Raycast(start, step.normalized, step.magnitude + 0.28f, ZenUtil.GroundMask).collider != null)
                {
                    Pop();
                    return;
                }
            }
            transform.position = next;
            float pulse = 1f + Mathf.Sin(t * 25f + delay * 40f) * 0.08f;
            // Width and height move in opposite directions by up to 8 percent, and delay shifts
            // the phase so neighbouring bubbles wobble out of step.
            transform.localScale = new Vector3(pulse, 2f - pulse, 1f);

            // Only the owner deals damage; every client pops the bubble.
            foreach (Player e in ZenUtil.Enemies(owner, next, 3f, false))
            {
                if (Vector2.Distance(next, e.transform.position) <= ZenUtil.HitRadius(e) + 0.28f)
                {
                    if (ZenUtil.IsMine(owner))
                    {
                        // Knockback points from where the bubble was at the start of this frame
                        // toward the enemy.
                        ZenUtil.Damage(owner, e, damage, (Vector2)e.transform.position - start);
                        BubbleRound.Pop(owner, e);
                    }
                    Pop();
                    return;
                }
            }
        }

        private void Pop()
        {
            ZenFx.Puff(transform.position, BubbleRound.Tint, 5, 3f, 0.08f, 0.3f);
            Destroy(gameObject);
        }
    }
}
