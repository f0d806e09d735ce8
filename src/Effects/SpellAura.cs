/*
 * Shows a timed visual effect around a player. Give creates it, and its own Update tears it down
 * once time runs out, the player is gone or inactive, or a ZenCleanup reset fires. The object is
 * placed under ZenSprites.Root rather than under the player, so Update moves its pieces to the
 * player each frame. The Stars and Confusion styles orbit three sprites above the head, while
 * Flames and Blood spawn random puffs.
 */
using System.Collections.Generic;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>Short-lived local decoration on a hit player, seen by every machine. Display only.</summary>
    public class SpellAura : MonoBehaviour
    {
        public enum Style { Stars, Flames, Blood, Confusion }

        private Player p;
        private float left;
        private float t;
        private Style style;
        private Color col;
        private readonly List<SpriteRenderer> bits = new List<SpriteRenderer>();

        /// <summary>
        /// A null player creates nothing. Only Stars and Confusion get sprites; Flames and Blood
        /// have none.
        /// </summary>
        internal static void Give(Player p, Style style, float seconds, Color col)
        {
            if (p == null) { return; }
            var go = new GameObject("Zen_SpellAura");
            go.transform.SetParent(ZenSprites.Root, false);
            var a = go.AddComponent<SpellAura>();
            a.p = p;
            a.left = seconds;
            a.style = style;
            a.col = col;

            if (style == Style.Stars || style == Style.Confusion)
            {
                var tex = ZenSprites.Load("Spr_Star.png", 0.35f);
                for (int i = 0; i < 3; i++)
                {
                    var bit = ZenSprites.MakeSprite("Zen_AuraBit", tex, p.transform.position, col, 18);
                    bit.transform.SetParent(go.transform, true);
                    a.bits.Add(bit);
                }
            }
        }

        /// <summary>
        /// Subscribes on Start and unsubscribes on destroy, so a reset removes every live aura.
        /// </summary>
        void Start() { ZenCleanup.OnReset += Kill; }
        void OnDestroy() { ZenCleanup.OnReset -= Kill; }

        void Kill()
        {
            // Guards against the event reaching a component Unity has already destroyed.
            if (this != null) { Destroy(gameObject); }
        }

        void Update()
        {
            left -= Time.deltaTime;
            t += Time.deltaTime;
            if (p == null || left <= 0f || !ZenUtil.IsActive(p))
            {
                Destroy(gameObject);
                return;
            }

            var c = (Vector2)p.transform.position;
            // The ring rises with the player's size.
            float head = 1.6f * Mathf.Max(0.7f, p.transform.localScale.x);
            switch (style)
            {
                case Style.Stars:
                case Style.Confusion:
                    // Stars circle one way at 5 radians per second, Confusion the other way at
                    // 3.5.
                    float speed = style == Style.Stars ? 5f : -3.5f;
                    for (int i = 0; i < bits.Count; i++)
                    {
                        if (bits[i] == null) { continue; }
                        // The three sprites sit a third of a turn apart on an ellipse 0.75 wide
                        // and 0.22 tall.
                        float a = t * speed + i * Mathf.PI * 2f / bits.Count;
                        bits[i].transform.position =
                            c + new Vector2(Mathf.Cos(a) * 0.75f, head + Mathf.Sin(a) * 0.22f);
                        bits[i].transform.Rotate(0f, 0f, 220f * Time.deltaTime);
                    }
                    break;
                case Style.Flames:
                    // A puff appears on about three frames in four, half of them in col and half
                    // in a fixed yellow.
                    if (UnityEngine.Random.value < 0.75f)
                    {
                        ZenFx.Puff(c + new Vector2(UnityEngine.Random.Range(-0.6f, 0.6f), UnityEngine.Random.Range(-0.7f, 0.5f)),
                            UnityEngine.Random.value < 0.5f ? col : new Color(1f, 0.85f, 0.3f, 1f),
                            1, 1.5f, UnityEngine.Random.Range(0.08f, 0.16f), 0.4f);
                    }
                    break;
                case Style.Blood:
                    // Blood drips on about a third of frames, always in col.
                    if (UnityEngine.Random.value < 0.35f)
                    {
                        ZenFx.Puff(c + new Vector2(UnityEngine.Random.Range(-0.5f, 0.5f), UnityEngine.Random.Range(-0.4f, 0.4f)),
                            col, 1, 1f, 0.07f, 0.5f);
                    }
                    break;
            }
        }
    }
}
