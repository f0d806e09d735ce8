using System;
using System.Collections.Generic;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Mech suit visual. The body hides the player's own gun while it is worn. The arm rotates
    /// to the aim direction, and the punch pose extends it.
    /// </summary>
    public class MechRig : MonoBehaviour
    {
        internal static MechRig Build(Player p)
        {
            // Floor the scale at 0.6 so a shrunken player still gets a usable rig, and use Abs so
            // a mirrored (negative) scale still gives a positive size. For example, a scale of 0.4
            // gives s = 0.6.
            float s = Mathf.Max(0.6f, Mathf.Abs(p.transform.localScale.x));
            var body = ZenSprites.MakeSprite("Zen_Mech",
                ZenSprites.Load("Spr_Mech_Body.png", 3.8f * s),
                p.transform.position, Color.white, 4);
            var r = body.gameObject.AddComponent<MechRig>();
            r.p = p;
            r.body = body;

            var pivotGo = new GameObject("Zen_MechArmPivot");
            pivotGo.transform.SetParent(body.transform, false);
            r.armPivot = pivotGo.transform;
            r.arm = ZenSprites.MakeSprite("Zen_MechArm",
                ZenSprites.Load("Spr_Mech_Arm.png", 2.2f * s), p.transform.position, Color.white, 6);
            // Parent without keeping the world position, so the localPosition below is measured
            // from the pivot. Rotating the pivot then swings the arm around it.
            r.arm.transform.SetParent(pivotGo.transform, false);
            r.arm.transform.localPosition = new Vector3(0.9f * s, 0f, 0f);

            // Hide the inner gun (base gun + child sprites) - the mech is a solid steel cover.
            var gun = p.data.weaponHandler ? p.data.weaponHandler.gun : null;
            // Only renderers that were enabled are recorded. OnDestroy therefore re-enables just
            // the ones this rig hid.
            if (gun != null)
                foreach (var rend in gun.GetComponentsInChildren<SpriteRenderer>(true))
                    if (rend != null && rend.enabled) { rend.enabled = false; r.hiddenGun.Add(rend); }
            return r;
        }

        /// <summary>
        /// A punchT of zero starts the punch in LateUpdate. A negative value means no punch is
        /// running.
        /// </summary>
        internal void Punch(Vector2 dir) { punchT = 0f; }

        private void OnDestroy()
        {
            foreach (var g in hiddenGun) if (g != null) g.enabled = true;
        }

        private void LateUpdate()
        {
            // If the player is gone, destroy the rig. OnDestroy still gives the hidden gun
            // renderers back.
            if (p == null) { UnityEngine.Object.Destroy(gameObject); return; }
            t += Time.deltaTime;
            float s = Mathf.Max(0.6f, Mathf.Abs(p.transform.localScale.x));
            Vector2 dir = ZenUtil.AimDirection(p);
            bool flip = dir.x < 0f;

            // Walk bob + body position + flip.
            float bob = ZenUtil.GetVelocity(p).x is float vx && Mathf.Abs(vx) > 1f && p.data.isGrounded
                ? Mathf.Abs(Mathf.Sin(t * 9f)) * 0.06f * s : 0f;
            transform.position = (Vector2)p.transform.position + new Vector2(0f, 0.45f * s + bob);
            body.flipX = flip;
            armPivot.localPosition = new Vector3((flip ? -1.05f : 1.05f) * s, -0.15f * s, 0f);

            // Aim angle, clamped so the arm stays on the body's near side (no orbiting over the top).
            float ang = Mathf.Atan2(dir.y, Mathf.Abs(dir.x)) * Mathf.Rad2Deg;
            ang = Mathf.Clamp(ang, -60f, 70f);
            armPivot.localRotation = Quaternion.Euler(0f, 0f, flip ? 180f - ang : ang);
            arm.flipY = flip;
            // Punch: quick extend + retract.
            float ext = 0f;
            if (punchT >= 0f)
            {
                punchT += Time.deltaTime;
                // The arm extends from 0 to 1 over 0.08s, then retracts over 0.2s. At punchT =
                // 0.18, ext = 0.5, so the arm sits at (0.9 + 0.6) * s.
                ext = punchT < 0.08f ? punchT / 0.08f : Mathf.Max(0f, 1f - (punchT - 0.08f) / 0.2f);
                if (punchT > 0.30f) punchT = -1f;
            }
            arm.transform.localPosition = new Vector3((0.9f + ext * 1.2f) * s, 0f, 0f);

            // Re-hide the inner gun in case the gun restored itself while the mech is on.
            foreach (var g in hiddenGun) if (g != null && g.enabled) g.enabled = false;
        }

        private Player p;
        private SpriteRenderer body;
        private Transform armPivot;
        private SpriteRenderer arm;
        private float t;
        private float punchT = -1f;
        private readonly List<SpriteRenderer> hiddenGun = new List<SpriteRenderer>();
    }
}
