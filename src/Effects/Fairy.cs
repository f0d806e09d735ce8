/*
 * Sends a fairy sprite to an enemy's head, lifts that enemy for a while, then removes itself. It
 * flies in at 22 units/s until it is within 0.3 units of the head point or 4 s old, then hovers
 * with a wobble. After 2 s of hovering it adds one FloatLock to the victim, and at 5 s it poofs.
 * Destroying the fairy also destroys that FloatLock and, on the owner's client, calls FairyGone on
 * the owner's TinkerBell effect.
 */
using System;
using System.Linq;
using HarmonyLib;
using BepInEx;
using UnityEngine;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.Utils.UI;
using UnboundLib.Networking;
using EvtaLix.Cards;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    public class Fairy : MonoBehaviour
    {
        private Player owner;
        private Player victim;
        private SpriteRenderer sr;
        private float age;
        /// <summary>
        /// Also the clock for the lift at 2 s and the end at 5 s.
        /// </summary>
        private float overHead = -1f;   // >=0 once she hovers over the victim's head
        private FloatLock hold;

        public void Init(Player o, Player v, SpriteRenderer r)
        {
            owner = o;
            victim = v;
            sr = r;
            ZenCleanup.OnReset += Kill;
        }

        private void OnDestroy()
        {
            ZenCleanup.OnReset -= Kill;
            // The lift lasts only as long as the fairy does.
            if (hold != null) Destroy(hold);
            if (owner != null && ZenUtil.IsMine(owner))
            {
                TinkerBell tb = ZenUtil.GetEffect<TinkerBell>(owner);
                if (tb != null) tb.FairyGone();
            }
        }

        private void Kill()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            // A missing or inactive victim ends the fairy at once.
            if (victim == null || !ZenUtil.IsActive(victim)) { Poof(); return; }
            float dt = Time.deltaTime;
            age += dt;

            // she hovers over the victim's head, wings fluttering fast
            Vector2 head = victim.transform.position + new Vector3(0f, 1.8f * Mathf.Max(0.7f, victim.transform.localScale.x) + 0.4f, 0f);

            Vector2 pos = transform.position;
            Vector2 wobble = new Vector2(Mathf.Sin(age * 5f) * 0.5f, Mathf.Sin(age * 10f) * 0.15f);
            if (overHead < 0f)
            {
                // fly in to the head
                pos = Vector2.MoveTowards(pos, head, 22f * dt);
                // The 4 s limit makes her settle even if she never closes in.
                if (Vector2.Distance(pos, head) < 0.3f || age > 4f) overHead = 0f;
                if (UnityEngine.Random.value < 0.5f) ZenFx.Puff(pos, TinkerBell.Dust, 1, 0.5f, 0.08f, 0.5f);
            }
            else
            {
                overHead += dt;
                // The head point sits 1.8 × max(0.7, x scale) + 0.4 above the victim: 2.2 at scale
                // 1, and 1.66 at scale 0.5, which is floored to 0.7.
                pos = head + wobble;
                if (UnityEngine.Random.value < 0.6f) ZenFx.Puff(pos + new Vector2(UnityEngine.Random.Range(-0.3f, 0.3f), -0.2f), TinkerBell.Dust, 1, 1.2f, 0.09f, 0.6f);
                // The hold == null check adds the FloatLock only once.
                if (overHead >= 2f && hold == null && overHead < 5f)
                {
                    hold = victim.gameObject.AddComponent<FloatLock>();
                    ZenFx.Burst(victim.transform.position, TinkerBell.Dust, 0.3f, 2.5f, 0.3f);
                }
                if (overHead >= 5f) { Poof(); return; }
            }
            transform.position = pos;
            transform.localScale = new Vector3(Mathf.Cos(age * 5f) >= 0f ? 1f : -1f, 1f, 1f);
            // Alpha pulses between 0.6 and 1.0.
            sr.color = new Color(1f, 1f, 1f, 0.8f + Mathf.Sin(age * 20f) * 0.2f);
        }

        private void Poof()
        {
            ZenFx.Puff(transform.position, TinkerBell.Dust, 8, 3f, 0.1f, 0.5f);
            Destroy(gameObject);
        }
    }
}
