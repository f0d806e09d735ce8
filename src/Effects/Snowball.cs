using System.Reflection;
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using InControl;
using Photon.Pun;
using EvtaLix.Core;
using Random = UnityEngine.Random;

namespace EvtaLix.Effects
{
    // ============== Snowball (hold Block to charge, release to throw) ==============

    /// <summary>
    /// ❄ <b>Snowball</b> — active. Hold the Block button to grow a snow ball on
    /// your head (<b>5 s</b> cooldown); release to throw it toward your aim.
    /// The ball rolls by real physics (a <see cref="PhysicsMaterial2D"/> +
    /// <see cref="CircleCollider2D"/>), so it stops on the actual ground and
    /// bounces off walls.
    ///
    /// <para><b>Networking:</b> the wind-up ball on the head is shown on every client
    /// through RPCs; the thrown ball is a synced <see cref="PhotonNetwork.Instantiate"/>
    /// instance owned by the thrower. Damage is applied by its <see cref="DamageBox"/>
    /// (20–75, by charge time).</para>
    /// </summary>
    public class Snowball : BlockAbility
    {
        public const string PrefabName = "Zen_Snowball";
        public const float  CooldownSeconds = 5f;
        /// <summary>
        /// Holds shorter than this never start a charge.
        /// </summary>
        public const float  HoldToStart     = 0.2f;     // hold this long before the head ball appears
        public const float  ChargeTime      = 5f;
        public const float  MinSize = 0.9f,  MaxSize = 3.4f;       // diameters (world units)
        public const float  MinDamage = 20f, MaxDamage = 75f;
        public const float  ThrowSpeed = 24f, ThrowUp = 7f;        // launch kick + arc
        public const float  Life = 6f;
        public const int    MaxBalls = 2;           // oldest de-spawns past this, per player

        internal static readonly Color Snow = new Color(0.78f, 0.84f, 0.9f, 1f);   // ❄ pale blue-white
        /// <summary>
        /// Linear in charge time, capped at ChargeTime: 2.5 s gives a diameter of 2.15.
        /// </summary>
        internal static float SizeAt(float t)   => Mathf.Lerp(MinSize, MaxSize, Mathf.Clamp01(t / ChargeTime));
        /// <summary>
        /// Same curve as size: 2.5 s gives 47.5 damage, 5 s or more gives 75.
        /// </summary>
        internal static float DamageAt(float t) => Mathf.Lerp(MinDamage, MaxDamage, Mathf.Clamp01(t / ChargeTime));

        private static bool registered;

        private float held;
        private bool charging;
        private bool sent;
        private float chargeAge;
        private float lastHealth;
        private SpriteRenderer headBall;

        /// <summary>
        /// Register the snowball as a synced prefab in the
        /// <see cref="PhotonNetwork.PrefabPool"/>.
        /// </summary>
        internal static void Register()
        {
            // Registering twice in the prefab pool would repeat setup; once per process.
            if (registered) return;
            registered = true;
            try
            {
                // Build the prefab structurally.
                var go = new GameObject(PrefabName);
                // The template stays inactive and survives scene loads; only pool instances are
                // live.
                go.SetActive(false);
                Object.DontDestroyOnLoad(go);
                go.layer = LayerMask.NameToLayer("Default");

                go.AddComponent<SpriteRenderer>().sprite = ZenSprites.Load("Spr_Snowball.png", 1f);

                // 2D rolling body + collider + material. Bounciness gives it snap off
                // ledges; friction lets the terrain's own 2D materials mesh on landing.
                var col = go.AddComponent<CircleCollider2D>();
                col.radius = 0.47f;
                col.sharedMaterial = new PhysicsMaterial2D("Zen_Snow") { bounciness = 0.35f, friction = 0.5f };
                var rb = go.AddComponent<Rigidbody2D>();
                // Heavy mass so players barely knock it off course.
                rb.mass = 300f; rb.gravityScale = 1f; rb.angularDrag = 0.05f;

                // Synced instance with fixed ownership.
                var view = go.AddComponent<PhotonView>();
                // These two are enum fields on PhotonView; assign by name so we
                // don't depend on the compile-time types.
                SetEnum(view, "Synchronization",  3);
                // Values are set only if the field exists; failures are swallowed so setup still
                // registers the prefab.
                SetEnum(view, "OwnershipTransfer", 0);  // OwnershipOption.Fixed

                var body = go.AddComponent<NetworkPhysicsObject>();
                body.photonView              = view;
                body.sendFreq                = 2;
                body.collisionThreshold      = 0f;
                body.shakeAmount             = 0f;
                body.maxShake                = 0f;
                body.playerColThreshold      = 1f;
                body.dmgAmount               = 0.5f;
                body.forceAmount             = 1500f;
                body.speed                   = 100f;
                body.bulletPushMultiplier    = 1f;
                body.sleepThreshold          = 1f;

                // Damage box; its damage is set per instance on throw.
                var dmg = go.AddComponent<DamageBox>();
                dmg.soundPlaySawDamage = false;
                dmg.towardsCenterOfMap = false;
                dmg.awayFromMe         = true;
                // Placeholder damage; SnowballBody.Apply overwrites it per instance.
                dmg.damage             = MinDamage;
                dmg.force              = 10000f;
                dmg.setFlyingFor       = 1f;
                dmg.shake              = 5f;
                dmg.cd                 = 0.3f;
                dmg.ignoreBlock        = true;

                go.AddComponent<SnowballBody>();

                PhotonNetwork.PrefabPool.RegisterPrefab(PrefabName, go);
            }
            catch (System.Exception e) { Debug.LogError($"[{"EvtaLix"}] Snowball setup failed: {e}"); }
        }

        private static void SetEnum(object target, string field, int value)
        {
            try
            {
                var fi = target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (fi != null) fi.SetValue(target, System.Enum.ToObject(fi.FieldType, value));
            }
            catch { }
        }

        private readonly List<GameObject> balls = new List<GameObject>();

        protected override float BaseCooldown => CooldownSeconds;
        protected override Color PipColor => Snow;

        /// <summary>
        /// Returning false leaves the block itself as a normal block; the ability runs from Update.
        /// </summary>
        protected override bool OnBlockOwner() => false;

        private Vector3 HeadSpot(float size)
        {
            // Player scale tracks body size, so the ball sits higher above larger players.
            var down = System.Math.Abs(player.transform.localScale.x);
            return player.transform.position + Vector3.up * (0.85f * Mathf.Max(0.6f, down) + size * 0.5f);
        }

        protected override void Update()
        {
            base.Update();
            if (player == null) return;

            // every client runs the growing ball on top of the holder
            if (charging)
            {
                chargeAge += Time.deltaTime;
                var size = SizeAt(chargeAge);
                if (headBall != null)
                {
                    headBall.transform.position = HeadSpot(size) + Vector3.up * (Mathf.Sin(chargeAge * 6f) * 0.05f);
                    headBall.transform.localScale = Vector3.one * size;
                    headBall.transform.rotation = Quaternion.Euler(0f, 0f, chargeAge * -90f);
                    if (Random.value < 0.15f)
                        ZenFx.Puff(headBall.transform.position + ((Vector3)Random.insideUnitCircle * size * 0.5f),
                            Snow, 1, 1.5f, 0.08f, 0.4f);
                }
            }

            // Input, cooldown and throwing are decided only on the owning client.
            if (!ZenUtil.IsMine(player)) return;
            var holding = ZenUtil.IsActive(player) && player.data.playerActions != null && player.data.playerActions.Block.IsPressed;

            // ---- Idle: wait out the still-hold, then start ----
            if (!charging)
            {
                held = holding ? held + Time.deltaTime : 0f;
                // sent stops a held button from firing a second start before the RPC sets
                // charging.
                if (held >= HoldToStart && Ready && !sent)
                {
                    sent = true;
                    lastHealth = player.data.health;
                    NetworkingManager.RPC(typeof(Snowball), nameof(RPCA_Start), player.playerID);
                }
                // sent clears only after release, so one long hold starts at most once.
                if (!holding) sent = false;
                return;
            }

            // ---- Charging: release throws; taking damage or going inactive
            //   cancels (with half the cooldown).
            if (sent) return;

            // Any health drop since the charge began counts as being hit; the 0.01 slack ignores
            // float noise.
            if (player.data.health < lastHealth - 0.01f || !ZenUtil.IsActive(player))
            {
                sent = true;
                cooldownLeft = Cooldown * 0.5f;
                NetworkingManager.RPC(typeof(Snowball), nameof(RPCA_End), player.playerID, false);
                return;
            }
            // Raising the baseline on healing means the healing itself is not mistaken for damage
            // later.
            lastHealth = Mathf.Max(lastHealth, player.data.health);

            if (!holding)
            {
                sent = true;
                Throw(chargeAge);
                cooldownLeft = Cooldown;
                NetworkingManager.RPC(typeof(Snowball), nameof(RPCA_End), player.playerID, true);
            }
        }

        /// <summary>Owner-initiated throw of the current size, with the last-balls cap applied.</summary>
        private void Throw(float age)
        {
            // Balls already destroyed by the timer or a reset are pruned before counting against
            // MaxBalls.
            balls.RemoveAll(b => b == null);
            if (balls.Count >= MaxBalls)
            {
                var oldest = balls[0];
                balls.RemoveAt(0);
                if (oldest != null) PhotonNetwork.Destroy(oldest);
            }

            var size = SizeAt(age);
            var dmg  = DamageAt(age);
            var spot = HeadSpot(size);
            // aim by the mouse/stick position, falling back to the aim direction
            // when the point is too close.
            var aim = ZenUtil.AimPoint(player) - (Vector2)spot;
            // Within 0.5 units of the head, the aim point gives a poor direction, so the aim
            // direction is used instead.
            var dir = aim.sqrMagnitude > 0.25f ? aim.normalized : ZenUtil.AimDirection(player);

            // Size and damage ride in the instantiation data so remote clients size the ball in
            // SnowballBody.Start.
            var ball = PhotonNetwork.Instantiate(PrefabName, spot, Quaternion.identity, 0, new object[] { size, dmg });
            if (ball == null) return;
            var body = ball.GetComponent<SnowballBody>();
            // Applied immediately on the spawner, since Start would run a frame later.
            if (body != null) body.Apply(size, dmg);

            var rb = ball.GetComponent<Rigidbody2D>();
            if (rb != null)
            {
                rb.velocity = dir * ThrowSpeed + Vector2.up * ThrowUp;
                // The spin matches the throw direction; straight up counts as right.
                rb.angularVelocity = -Mathf.Sign(dir.x == 0 ? 1f : dir.x) * 360f;
            }

            balls.Add(ball);
            // Lifetime cleanup; if the cap or a reset destroyed the ball first, the Unity null
            // check skips it.
            Plugin.Instance.ExecuteAfterSeconds(Life, () =>
            {
                if (ball == null) return;
                balls.Remove(ball);
                PhotonNetwork.Destroy(ball);
            });
        }

        private static Snowball On(Player p) => p == null ? null : p.GetComponentInChildren<Snowball>();

        [UnboundRPC]
        private static void RPCA_Start(int id)
        {
            var s = On(ZenUtil.GetPlayer(id));
            if (s == null) return;
            // Resetting sent here also ends the owner's pre-start wait state.
            s.charging = true; s.chargeAge = 0f; s.sent = false;
            if (s.headBall == null)
                s.headBall = ZenSprites.MakeSprite("Zen_SnowballHead", ZenSprites.Load("Spr_Snowball.png", 1f),
                    s.HeadSpot(MinSize), Color.white, 15);
            ZenFx.Puff(s.HeadSpot(MinSize), Snow, 6, 3f, 0.12f, 0.35f);
        }

        [UnboundRPC]
        private static void RPCA_End(int id, bool thrown)
        {
            var s = On(ZenUtil.GetPlayer(id));
            if (s == null) return;
            if (s.headBall != null)
            {
                var pos = s.headBall.transform.position;
                var sc  = s.headBall.transform.localScale.x;
                if (!thrown)
                {
                    ZenFx.Puff(pos, Snow, 16, 7f, 0.18f * Mathf.Max(1f, sc * 0.6f), 0.5f);
                    ZenFx.Burst(pos, new Color(Snow.r, Snow.g, Snow.b, 0.6f), sc * 0.5f, sc * 1.6f, 0.25f);
                }
                Object.Destroy(s.headBall.gameObject);
            }
            s.headBall = null;
            // Clearing held means the next charge needs a fresh 0.2 s hold.
            s.charging = false; s.held = 0f;
        }

        protected override void ResetSpawns()
        {
            charging = false;
            if (headBall != null) { Object.Destroy(headBall.gameObject); headBall = null; }
            // Only the owner may network-destroy its own instances.
            if (player != null && ZenUtil.IsMine(player))
                foreach (var b in balls)
                    if (b != null) PhotonNetwork.Destroy(b);
            balls.Clear();
        }
    }
}
