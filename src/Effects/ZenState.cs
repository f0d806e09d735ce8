/*
 * Update tracks the player's remaining respawns to trigger Reborn when the count drops, and
 * measures speed from the frame-to-frame position change to time how long the player holds still.
 * Healing switches on after StillTime seconds of low speed while active and heals every frame it
 * stays on. Reborn and Unreborn multiply and divide the same stats, and the reborn flag ensures
 * the change is applied and undone at most once. Round reset and destruction both clear healing
 * and rebirth. The aura ring fades in while healing and fades out afterward.
 */
using System;
using HarmonyLib;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Two effects on one component.
    // Still: stand motionless for 1.5s to start regenerating ~20 hp/s — and while
    //        regenerating you obviously cannot move either. Re-checked continuously.
    // Rebirth: losing a life shrinks you to half size and gives a 1.5x multiplicative
    //        movement boost until the next point.
    public class ZenState : StackingEffect
    {
        internal static readonly Color Calm = new Color(0.45f, 0.75f, 0.75f, 0.8f);   // water blue
        public const float StillTime = 1.5f;
        public const float Regen = 20f;
        public const float StillSpeed = 0.35f;   // units/s, above this resets the hold
        private Player player;
        private Vector2 lastPos;
        private float still;
        /// <summary>
        /// A value of -1 means there is no baseline yet, so the next Update only records the count
        /// and cannot trigger Reborn.
        /// </summary>
        private int lastRespawns = -1;
        private bool healing, reborn;
        private SpriteRenderer aura;

        private void Start()
        {
            player = GetComponentInParent<Player>();
            if (player != null) lastPos = player.transform.position;
            ZenCleanup.OnReset += NewPoint;
        }
        private void OnDestroy()
        {
            ZenCleanup.OnReset -= NewPoint;
            SetHealing(false);
            Unreborn();
            if (aura != null) Destroy(aura.gameObject);
        }

        private void NewPoint()
        {
            SetHealing(false);
            Unreborn();
            still = 0f;
            // Forces a fresh baseline so the respawn count for the new point is read without
            // comparison.
            lastRespawns = -1;
        }

        private void SetHealing(bool on)
        {
            // Repeated calls with the same state do nothing, so the burst plays only when healing
            // starts.
            if (on == healing || player == null) return;
            healing = on;
            if (on) ZenFx.Burst(player.transform.position, Calm, 0.4f, 2.6f, 0.4f);
        }

        private void Reborn()
        {
            if (reborn || player == null) return;
            reborn = true;
            player.data.stats.movementSpeed *= 1.5f;
            // Unreborn divides by these same factors to reverse the change.
            player.data.stats.sizeMultiplier *= 0.5f;
            Resize();
            ZenFx.Burst(player.transform.position, Calm, 0.6f, 4f, 0.5f);
        }

        private void Unreborn()
        {
            if (!reborn || player == null) return;
            reborn = false;
            player.data.stats.movementSpeed /= 1.5f;
            player.data.stats.sizeMultiplier /= 0.5f;
            Resize();
        }

        private void Resize()
        {
            // Size and mass are recomputed by calling a method by name through reflection;
            // failures are ignored and the stat change is kept.
            try { Traverse.Create(player.data.stats).Method("ConfigureMassAndSize").GetValue(); }
            catch (Exception) { }
        }

        private void Update()
        {
            if (player == null) return;
            int life = player.data.stats.remainingRespawns;
            if (lastRespawns >= 0 && life < lastRespawns) Reborn();
            lastRespawns = life;

            bool active = ZenUtil.IsActive(player);
            Vector2 now = player.transform.position;
            // For example, moving 0.005 units in a 0.016 s frame gives about 0.31 units/s, which
            // is below StillSpeed and counts as still.
            float speed = (now - lastPos).magnitude / Mathf.Max(Time.deltaTime, 0.0001f);
            lastPos = now;
            if (!active || speed > StillSpeed) still = 0f;
            else still += Time.deltaTime;
            // Healing stops in the first frame the player moves too fast or becomes inactive.
            SetHealing(active && still >= StillTime);
            if (healing) player.data.healthHandler.Heal(Regen * Time.deltaTime);
            Aura();
        }

        private void Aura()
        {
            if (healing && aura == null)
                aura = ZenSprites.MakeSprite("Zen_ZenAura", ZenSprites.Load("Spr_ZenRing.png", 3.2f),
                    player.transform.position, Color.white, 9);
            if (aura == null) return;
            if (!healing)
            {
                Color c = aura.color; c.a -= Time.deltaTime * 4f; aura.color = c;
                if (c.a <= 0f) { Destroy(aura.gameObject); aura = null; }
                return;
            }
            // The 0.7 floor keeps the ring visible on a player shrunk by Reborn.
            float sc = Mathf.Max(0.7f, player.transform.localScale.x);
            aura.transform.position = player.transform.position;
            aura.transform.Rotate(0f, 0f, 25f * Time.deltaTime);   // slow contemplative spin
            float pulse = 1f + Mathf.Sin(Time.time * 2.2f) * 0.06f;
            aura.transform.localScale = Vector3.one * sc * pulse;
            // Alpha rises by 3 per second up to 1; the fade-out above falls by 4 per second, about
            // 0.25 s from full.
            aura.color = new Color(1f, 1f, 1f, Mathf.Min(1f, aura.color.a + Time.deltaTime * 3f));
            // Each frame has a 20% chance to emit one drifting puff below the player.
            if (UnityEngine.Random.value < 0.2f)
                ZenFx.Puff((Vector2)player.transform.position + new Vector2(UnityEngine.Random.Range(-1f, 1f), -0.8f), Calm, 1, 1.2f, 0.08f, 0.8f);
        }
    }
}
