using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;
using UnityEngine;

namespace EvtaLix.Effects
{
    // "PHD Flopper": landing after a fall damages nearby enemies with a burst.
    //
    // Landing detection runs on the owner's own client (isGrounded + fallen far
    // enough); the burst FX then play on every client from the networked
    // landing point.
    public class PhdFlopper : StackingEffect
    {
        public const float MinFall = 4f;
        public const float MaxFall = 15f;
        public const float Radius = 4f;
        public const float FullRadius = 1.5f; // around ground zero

        // Share of the flopper's current health dealt at a max fall, per stack.
        public const float DamageOfHealth = 0.4f;

        private Player player;
        private float yMax = -1000f;
        private bool wasGrounded = true;

        private void Start() => player = GetComponentInParent<Player>();

        private void Update()
        {
            // Only the owner tracks falls, so the damage is dealt once and the burst is sent once.
            if (player == null || !ZenUtil.IsMine(player)) return;
            // While inactive the fall state resets, so respawning or reviving isn't read as a
            // landing from the old height.
            if (!ZenUtil.IsActive(player))
            {
                yMax = -1000f;
                wasGrounded = true;
                return;
            }

            float y = player.transform.position.y;
            bool grounded = player.data.isGrounded;

            // yMax holds the highest point since leaving the ground, so a jump's rise is measured
            // from its peak.
            if (!grounded) yMax = Mathf.Max(yMax, y);

            if (grounded && !wasGrounded)
            {
                // A fall under 0 (landing higher than the peak) becomes 0; falls past MaxFall
                // count as MaxFall.
                float fall = Mathf.Clamp(yMax - y, 0f, MaxFall);
                if (fall >= MinFall) Flop(fall);
                yMax = -1000f;
            }
            // Set every grounded frame, so walking off a ledge measures from the ledge height, not
            // from -1000.
            if (grounded) yMax = y; // the next fall starts from the ground height
            wasGrounded = grounded;
        }

        private void Flop(float fall)
        {
            Vector2 at = player.transform.position;
            // Scales with the flopper's own current health, the fall share and stacks. At 100
            // health, a 7.5 fall and 1 stack: 100 * 0.4 * 0.5 = 20.
            float power = player.data.health * DamageOfHealth * (fall / MaxFall) * Stacks;
            foreach (var v in ZenUtil.Enemies(player, at, Radius, false))
            {
                float dist = Vector2.Distance(at, (Vector2)v.transform.position);
                // Full damage within 1.5, then quadratic falloff to 0 at Radius; at 2.75 it is 1 -
                // 0.5^2 = 0.75.
                float falloff = dist <= FullRadius ? 1f
                    : 1f - Mathf.Pow((dist - FullRadius) / (Radius - FullRadius), 2f);
                if (falloff > 0f) ZenUtil.Damage(player, v, power * falloff, Vector2.up);
            }
            // Power sent is the 0 to 1 fall share; it scales only the visuals on every client.
            NetworkingManager.RPC(typeof(PhdFlopper), nameof(RPCA_Boom), at.x, at.y, fall / MaxFall);
        }

        // The vanilla "explosive bullet" impact FX (its Explosion instances
        // stripped), cached so the flop kaboom needs no asset bundle of its own.
        private static GameObject explosionFx;
        private static bool searched;

        private static GameObject ExplosionFx()
        {
            // The lookup runs once even when it fails, so a missing FX isn't searched for every
            // landing.
            if (!searched)
            {
                searched = true;
                try
                {
                    var shapes = VanillaBullets.Get("explosive bullet");
                    if (shapes != null)
                        foreach (var shape in shapes) if (shape != null && shape.effect != null)
                        { explosionFx = shape.effect; break; }
                }
                catch { }
            }
            return explosionFx;
        }

        [UnboundRPC]
        private static void RPCA_Boom(float x, float y, float power)
        {
            Vector2 at = new Vector2(x, y);
            var fx = ExplosionFx();
            if (fx != null)
            {
                var boom = Object.Instantiate(fx, at, Quaternion.identity);
                // Components are removed immediately so they can't act on this frame before
                // Destroy would take effect.
                foreach (var e in boom.GetComponentsInChildren<Explosion>(true))
                    Object.DestroyImmediate(e);  // no damage from the vanilla kit
                // Scale goes from 0.6x at no power to 1.2x at max fall.
                boom.transform.localScale *= 0.6f + power * 0.6f;
                Object.Destroy(boom, 3f);
            }
            ZenFx.Burst(at, new Color(1f, 0.55f, 0.2f, 0.7f), 0.5f, 8f * (0.5f + power * 0.5f), 0.3f);
            ZenFx.Puff(at, new Color(0.45f, 0.4f, 0.38f, 0.9f), 12, 9f, 0.18f, 0.5f);
            EffectKit.Shake(Vector2.down * (1f + power * 2f));
        }
    }
}
