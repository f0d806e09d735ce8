/*
 * Runs a temporary tornado that pulls players toward its center and then launches homing sharks,
 * one per target id. SharknadoFx grows and fades two funnel sprites and tugs players inward each
 * frame. From five seconds on it spits a Shark every 0.12 seconds at a fan of angles. Each Shark
 * steers toward its target or the first enemy found, and on the owner's side it damages a close
 * target and calls Sharknado.SendBite. Bite switches the shark into a phase where it clings to the
 * victim and drags them toward the nearest border. Both components destroy themselves when their
 * owner is gone or on the ZenCleanup reset event.
 */
using System;
using System.Linq;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    public class SharknadoFx : MonoBehaviour
    {
        private Player owner;
        private Vector2 center;
        private int[] targets;
        private int spat;
        private float age, nextSpit, life;
        private SpriteRenderer funnel, funnel2;

        public void Init(Player o, Vector2 at, int[] ids)
        {
            owner = o;
            center = at;
            targets = ids;
            // The lifetime covers the spit phase plus the fade. For example, four targets give 5 +
            // 0.48 + 0.6 = 6.08 seconds.
            life = 5f + ids.Length * 0.12f + 0.6f;
            nextSpit = 5f;

            var spr = ZenSprites.Load("Spr_Tornado.png", 7f);
            funnel = ZenSprites.MakeSprite("Zen_Tornado", spr, at, new Color(1f, 1f, 1f, 0f), 14);
            funnel2 = ZenSprites.MakeSprite("Zen_Tornado2", spr, at, new Color(1f, 1f, 1f, 0f), 13);
            funnel.transform.SetParent(transform, true);
            funnel2.transform.SetParent(transform, true);

            // The handler is removed again in OnDestroy, so the static event keeps no destroyed
            // object.
            ZenCleanup.OnReset += Kill;
        }

        private void OnDestroy() { ZenCleanup.OnReset -= Kill; }
        private void Kill()
        {
            // Unity's overloaded null check skips an object that is already destroyed.
            if (this != null)
                UnityEngine.Object.Destroy(gameObject);
        }

        private void Update()
        {
            if (owner == null) { UnityEngine.Object.Destroy(gameObject); return; }
            float dt = Time.deltaTime;
            age += dt;

            if (age > life)
            {
                ZenFx.Puff(center, Sharknado.Wind, 16, 7f, 0.3f, 0.6f);
                UnityEngine.Object.Destroy(gameObject);
                return;
            }

            float grow = Mathf.Clamp01(age / 0.8f);
            float fade = Mathf.Clamp01((life - age) / 0.6f);
            // Scale rises over the first 0.8 seconds and falls over the last 0.6, and the smaller
            // of the two is used.
            float size = Mathf.Min(grow, fade);
            float sway = Mathf.Sin(age * 3.1f) * 0.35f;
            funnel.transform.position = center + new Vector2(sway, 0f);
            // The x scale flips sign whenever the sine does, roughly every 0.14 seconds.
            funnel.transform.localScale = new Vector3((Mathf.Sin(age * 22f) > 0 ? 1f : -1f) * size, size, 1f);
            funnel.color = new Color(1f, 1f, 1f, 0.9f * size);
            funnel2.transform.position = center + new Vector2(-sway * 0.6f, 0.1f);
            funnel2.transform.localScale = new Vector3(-(Mathf.Sin(age * 22f) > 0 ? 1f : -1f) * size * 1.12f, size * 1.05f, 1f);
            funnel2.color = new Color(0.8f, 0.85f, 0.95f, 0.45f * size);

            if (UnityEngine.Random.value < 0.6f)
            {
                float h = UnityEngine.Random.Range(-2.2f, 2.2f);
                // The puff radius widens with height, from 0.6 at h = -2.2 to 2.58 at h = 2.2.
                float radius = 0.6f + (h + 2.2f) * 0.45f;
                Vector2 pos = center + new Vector2(Mathf.Sin(age * 9f + h) * radius, h) * size;
                ZenFx.Puff(pos, Sharknado.Wind, 1, 2.5f, 0.15f, 0.4f);
            }

            foreach (Player e in PlayerManager.instance.players)
            {
                // Pull applies only to players that IsMine and IsActive accept. Players within 1.2
                // units of the center are left alone.
                if (e == null || !ZenUtil.IsMine(e) || !ZenUtil.IsActive(e))
                    continue;
                Vector2 toMe = center - (Vector2)e.transform.position;
                float dist = toMe.magnitude;
                if (dist < 1.2f)
                    continue;
                // Pull grows with distance up to 4 units. At distance 2 and full size it adds 304
                // × 0.5 = 152 units per second of velocity.
                ZenUtil.AddVelocity(e, toMe / dist * 304f * size * Mathf.Clamp01(dist / 4f) * dt);
            }

            if (spat < targets.Length && age >= nextSpit)
            {
                nextSpit += 0.12f;
                // Launch angles alternate either side of straight up and widen with every pair:
                // spat 0 gives 115°, 1 gives 65°, 2 gives 127° and 3 gives 53°.
                float deg = (90f + ((spat % 2 == 0) ? 1f : -1f) * (25f + 12f * (spat / 2))) * Mathf.Deg2Rad;
                var go = ZenSprites.MakeSprite("Zen_Shark", ZenSprites.Load("Spr_Shark.png", 6f), center + Vector2.up * 3f, Color.white, 17);
                go.gameObject.AddComponent<Shark>().Init(owner, ZenUtil.GetPlayer(targets[spat]),
                    new Vector2(Mathf.Cos(deg), Mathf.Sin(deg)), spat);
                ZenFx.Puff(center + Vector2.up * 3f, Sharknado.Wind, 10, 7f, 0.3f, 0.5f);
                spat++;
            }
        }
    }

    public class Shark : MonoBehaviour
    {
        internal int OwnerId, Index;
        private Player owner, target;
        private Vector2 vel;
        private float age, biteAge = -1f;
        private Player victim;
        private Vector2 biteOffset, dragDir;
        private SpriteRenderer sr;
        private Sprite swim, chomp;

        public void Init(Player o, Player t, Vector2 dir, int index)
        {
            owner = o;
            target = t;
            OwnerId = o.playerID;
            Index = index;
            // The shark starts at 1.2 times the cruise speed of 13, and homing later resets it to
            // 13.
            vel = dir * 13f * 1.2f;
            sr = GetComponent<SpriteRenderer>();
            swim = sr.sprite;
            chomp = ZenSprites.Load("Spr_SharkBite.png", 6f);
            ZenCleanup.OnReset += Kill;
        }

        private void OnDestroy() { ZenCleanup.OnReset -= Kill; }
        private void Kill()
        {
            if (this != null)
                UnityEngine.Object.Destroy(gameObject);
        }

        public void Bite(Player v)
        {
            // A shark bites only once, and later calls are ignored.
            if (biteAge >= 0f) return;
            biteAge = 0f;
            victim = v;
            biteOffset = victim != null ? (Vector2)transform.position - (Vector2)victim.transform.position : Vector2.zero;
            // The offset is capped at 1.5 units, so the shark clings close to the victim.
            biteOffset = Vector2.ClampMagnitude(biteOffset, 1.5f);
            dragDir = victim != null ? ZenUtil.NearestBorderDirection(victim.transform.position) : Vector2.zero;
            sr.sprite = chomp;
            ZenFx.Puff(transform.position, new Color(0.85f, 0.05f, 0.05f), 14, 6f, 0.2f, 0.5f);
        }

        private void Update()
        {
            if (owner == null) { UnityEngine.Object.Destroy(gameObject); return; }
            float dt = Time.deltaTime;
            age += dt;

            // While biting, the shark skips normal flight, the fade and the eight-second timeout.
            // It is removed 1.7 seconds after the bite starts.
            if (biteAge >= 0f)
            {
                biteAge += dt;
                // Only a victim that IsMine accepts gets its velocity set, dragging it at 22
                // toward the border every frame.
                if (victim != null && ZenUtil.IsMine(victim) && ZenUtil.IsActive(victim))
                    ZenUtil.SetVelocity(victim, dragDir * 22f);
                Vector2 lock_ = victim != null ? (Vector2)victim.transform.position + biteOffset : (Vector2)transform.position;
                transform.position = lock_ + new Vector2(Mathf.Sin(biteAge * 60f) * 0.15f, 0f);
                transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Sin(biteAge * 45f) * 25f);
                sr.sprite = Mathf.Sin(biteAge * 30f) > 0 ? chomp : swim;
                if (UnityEngine.Random.value < 0.35f)
                    ZenFx.Puff(transform.position, new Color(0.8f, 0f, 0f), 1, 3f, 0.12f, 0.4f);
                if (biteAge > 1.7f)
                {
                    ZenFx.Puff(transform.position, new Color(0.7f, 0.85f, 1f), 10, 5f, 0.2f, 0.4f);
                    UnityEngine.Object.Destroy(gameObject);
                }
                return;
            }

            // Alpha falls from 1 at 7.5 seconds to 0 at 8.
            float n = Mathf.Clamp01((8f - age) / 0.5f);
            sr.color = new Color(1f, 1f, 1f, n);
            if (age > 8f) { UnityEngine.Object.Destroy(gameObject); return; }

            if (target == null || !ZenUtil.IsActive(target))
                target = ZenUtil.Enemies(owner, transform.position, 99999f, false).FirstOrDefault();

            Vector2 pos = transform.position;
            // Homing starts after 0.4 seconds and turns at most 170 degrees per second.
            if (age > 0.4f && target != null)
            {
                Vector2 want = (Vector2)target.transform.position - pos;
                float cur = Mathf.Atan2(vel.y, vel.x) * Mathf.Rad2Deg;
                float toward = Mathf.Atan2(want.y, want.x) * Mathf.Rad2Deg;
                float rad = Mathf.MoveTowardsAngle(cur, toward, 170f * dt) * Mathf.Deg2Rad;
                vel = new Vector2(Mathf.Cos(rad), Mathf.Sin(rad)) * 13f;
            }
            pos += vel * dt;
            transform.position = pos;

            float facing = Mathf.Atan2(vel.y, vel.x) * Mathf.Rad2Deg;
            transform.rotation = Quaternion.Euler(0f, 0f, facing);
            transform.localScale = new Vector3(1f, vel.x < 0 ? -1f : 1f, 1f);
            sr.sprite = Mathf.Sin(age * 14f) > 0.6f ? chomp : swim;

            // Damage is dealt only where IsMine accepts the owner. It is 65% of the target's max
            // health, applied once the shark is within the target's hit radius plus 1.8.
            if (!ZenUtil.IsMine(owner) || target == null)
                return;
            float hit = ZenUtil.HitRadius(target) + 1.8f;
            if (Vector2.Distance(pos, target.transform.position) > hit)
                return;
            ZenUtil.Damage(owner, target, target.data.maxHealth * 0.65f, vel);
            Sharknado.SendBite(owner, Index, target);
        }
    }
}
