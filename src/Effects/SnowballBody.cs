using UnityEngine;
using Photon.Pun;
using EvtaLix.Core;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace EvtaLix.Effects
{
    /// <summary>
    /// ❄ Runtime behaviour of the synced snowball <see cref="PhotonNetwork.Instantiate"/>
    /// instance — sizes the body/damage, puffs snow while it rolls and when it bursts,
    /// and bounces off players it touches.
    ///
    /// Sizing goes through <see cref="Apply"/> on the spawner first, and is also read from
    /// the instantiation data in <see cref="Start"/> on other clients (the prefab object
    /// itself is authored at a neutral 1-unit size and scaled here per instance).
    /// </summary>
    public class SnowballBody : MonoBehaviour
    {
        /// <summary>
        /// True once sized; OnDestroy skips the burst for unsized objects such as the inactive
        /// template.
        /// </summary>
        private bool applied;
        private Rigidbody2D rb;
        private float puffTimer;
        private float size = 1f;

        public void Apply(float s, float dmg)
        {
            applied = true;
            size = s;
            // the prefab is 1-unit — we scale per instance
            transform.localScale = Vector3.one * s;
            var box = GetComponent<DamageBox>();
            if (box != null) box.damage = dmg;
        }

        private void Start()
        {
            rb = GetComponent<Rigidbody2D>();
            // The spawner has already applied size via Apply before Start runs.
            if (applied) return;
            var view = GetComponent<PhotonView>();
            if (view == null) { return; }
            if (!(view.InstantiationData is object[] args) || args.Length < 2) return;
            // Values must arrive as floats; anything else leaves the ball at 1-unit size.
            if (args[0] is float s && args[1] is float dmg) Apply(s, dmg);
        }

        // ---------- Ground rubble while it rolls ----------
        private void Update()
        {
            if (rb == null) return;
            puffTimer -= Time.deltaTime;
            if (puffTimer > 0f) return;
            // Below 2 units per second (squared 4) it is treated as not rolling.
            if (rb.velocity.sqrMagnitude < 4f) return;     // not really rolling
            puffTimer = 0.06f;
            // Origin sits just under the ball's bottom, about 0.48 of its diameter down.
            var origin = (Vector2)transform.position + Vector2.down * size * 0.48f;
            // The short ray only hits ground right beneath it, so there is no rubble while
            // airborne.
            var hit = Physics2D.Raycast(origin + Vector2.up * 0.1f, Vector2.down, 0.4f, ZenUtil.GroundMask);
            if (hit.collider == null) return;
            ZenFx.Puff(origin, Snowball.Snow, 2, 3.5f, 0.1f + size * 0.03f, 0.35f);
        }

        // ---------- Burst puff ----------
        private void OnDestroy()
        {
            if (!applied) return;
            ZenFx.Puff(transform.position, Snowball.Snow, 14, 6f, 0.15f + size * 0.05f, 0.5f);
        }

        // Touching a player bounces the snowball away from them. The owner applies
        // it so it syncs; a short cooldown stops one contact from re-firing.
        private float lastBounce = -1f;
        private void OnCollisionEnter2D(Collision2D c)
        {
            if (c == null || c.collider == null || rb == null) return;
            var target = c.collider.GetComponentInParent<Player>();
            if (target == null) return;                       // hit a wall/terrain — leave it alone
            // 0.15 s gate so one contact's repeated enter events do not stack bounces.
            if (Time.time - lastBounce < 0.15f) return;       // don't spam one contact
            lastBounce = Time.time;
            var at = c.contacts.Length > 0 ? (Vector3)c.contacts[0].point : transform.position;
            // The puff shows on every client; only the velocity change is owner-only.
            ZenFx.Puff(at, Snowball.Snow, 8, 5f, 0.12f, 0.35f);
            var view = GetComponent<PhotonView>();
            if (view != null && !view.IsMine) return;         // only the owner drives it back
            var dir = (Vector2)transform.position - (Vector2)target.transform.position;
            dir = dir.sqrMagnitude > 0.001f ? dir.normalized : Vector2.up;
            // Keeps at least 9 units per second so a slow ball still clears the player.
            var spd = Mathf.Max(rb.velocity.magnitude * 0.7f, 9f);
            rb.velocity = dir * spd + Vector2.up * 5f;
        }
    }
}
