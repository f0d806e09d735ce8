using HarmonyLib;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Phase Walk — when you BLOCK, you vanish out of reality and slide
    /// through walls for a beat. If the phase ends inside a wall it lasts a
    /// little longer, then nudges you to the nearest open pocket.
    /// 3s cooldown while recovering.
    ///
    /// Phasing disables the PlayerCollision component that owns wall
    /// collision. Everything else — damage hitbox, gun, cards — is untouched.
    /// </summary>
    public class PhaseWalk : StackingEffect
    {
        public const float Duration = 1f;
        public const float Cooldown = 3f;
        public const float Speed = 14f;     // straight line in the walked direction
        public const float Grace = 0.75f;   // extra phased time if you end up inside a wall

        internal static readonly Color Col = new Color(0.55f, 0.85f, 1f, 1f);

        private Player player;
        private Block block;
        private PlayerCollision col;
        private float left;
        private float cd;
        private float grace;
        private SpriteRenderer glow;

        private void Start()
        {
            player = GetComponentInParent<Player>();
            if (player == null)
            {
                Destroy(gameObject);
                return;
            }
            block = player.data.block;
            col = player.GetComponentInParent<PlayerCollision>();
            // Both subscriptions are undone in OnDestroy; keep the two in step.
            block.BlockAction += this.OnBlock;
            ZenCleanup.OnReset += this.Clear;
        }

        private void OnDestroy()
        {
            if (block != null)
            {
                block.BlockAction -= this.OnBlock;
            }
            ZenCleanup.OnReset -= this.Clear;
            // Clear ends with Solidify, so destroying or resetting the effect never leaves wall
            // collision off.
            this.Clear();
        }

        private void Clear()
        {
            this.left = 0f;
            this.cd = 0f;
            this.grace = 0f;
            if (this.glow != null)
            {
                Destroy(this.glow.gameObject);
            }
            this.glow = null;
            this.Solidify();
        }

        /// <summary>Stop the collision mover — the player phases through walls.</summary>
        private void Ghostify()
        {
            if (this.col != null)
            {
                this.col.enabled = false;
            }
        }

        /// <summary>Hand back the wall collision, already in sync with where
        /// the player is so nothing snaps or pops. Wall detection is ignored
        /// for a few frames after re-enabling.</summary>
        private void Solidify()
        {
            // Returns when collision is already on, so End followed by Clear re-enables only once
            // and does not re-arm the wall-ignore frames.
            if (this.col == null || this.col.enabled || this.player == null)
            {
                return;
            }
            // lastPos is written before the component is re-enabled, so its first step starts from
            // where the phase left the player, not from where phasing began.
            Traverse.Create(this.col).Field("lastPos")
                .SetValue((Vector2)this.player.transform.position);
            this.col.enabled = true;
            this.col.IgnoreWallForFrames(3);
        }

        /// <summary>
        /// True during the timed walk and during the grace period.
        /// </summary>
        internal bool Phasing => this.left > 0f || this.grace > 0f;

        private void OnBlock(BlockTrigger.BlockTriggerType trigger)
        {
            // Only the owner may start a phase. The RPC then runs on every client so all copies
            // ghost together. Phasing and cooldown both block re-triggering.
            if (player == null || !player.IsMine() || Phasing || cd > 0f || !player.IsActive())
            {
                return;
            }
            NetworkingManager.RPC(typeof(PhaseWalk), nameof(RPCA_Start), player.playerID);
        }

        [UnboundRPC]
        private static void RPCA_Start(int id)
        {
            Player p = id.GetPlayer();
            PhaseWalk pw = p.GetEffect<PhaseWalk>();
            if (pw == null)
            {
                return;
            }
            pw.left = Duration;
            // A new phase always begins with the full walk and no leftover grace.
            pw.grace = 0f;
            pw.Ghostify();
            ZenFx.Burst(p.transform.position, new Color(Col.r, Col.g, Col.b, 0.6f), 0.5f, 3f, 0.3f);
            ZenAudio.Play("Sfx_Zap.wav", 0.05f, 0.7f);
            if (pw.glow == null)
            {
                pw.glow = ZenSprites.MakeSprite("Zen_PhaseGlow", ZenSprites.Circle,
                    p.transform.position, new Color(Col.r, Col.g, Col.b, 0.3f), 11);
            }
        }

        private void Update()
        {
            if (player == null)
            {
                return;
            }
            float dt = Time.deltaTime;
            // Cooldown only counts down while not phasing; End sets it.
            if (!Phasing)
            {
                if (cd > 0f)
                {
                    cd -= dt;
                }
                return;
            }
            if (!player.IsActive()) // died (or round over) while phased
            {
                End();
                return;
            }
            // Re-applied on every phased frame, so collision stays off for the whole phase.
            Ghostify();
            Vector2 pos = player.transform.position;
            if (glow != null)
            {
                float size = 2.4f * Mathf.Max(0.6f, player.transform.localScale.x);
                glow.transform.position = pos;
                glow.transform.localScale = Vector3.one * size * (1f + 0.06f * Mathf.Sin(Time.time * 18f));
                glow.color = new Color(Col.r, Col.g, Col.b, grace > 0f ? 0.45f + 0.2f * Mathf.Sin(Time.time * 30f) : 0.3f);
            }
            if (Random.value < 0.6f)
            {
                ZenFx.Puff((Vector3)(pos + Random.insideUnitCircle * 0.5f),
                    new Color(Col.r, Col.g, Col.b, 0.5f), 1, 0.4f, 0.22f, 0.35f);
            }
            // Only the owner times the phase and picks where it ends. Other clients keep ghosting
            // until RPCA_End arrives.
            if (!player.IsMine())
            {
                return;
            }
            // the player's own disc — no wall may overlap it once phasing ends
            float rad = 0.8f * Mathf.Max(0.6f, player.transform.localScale.x);
            if (left > 0f)
            {
                left -= dt;
                if (left <= 0f)
                {
                    // rad example: scale 1 gives 0.8; scale 0.3 is clamped to 0.6, giving 0.48.
                    if (Placement.Solid(pos, rad))
                    {
                        grace = Grace; // stopped INSIDE a wall: keep ghosting until we're out
                        return;
                    }
                    this.Finish(pos, rad);
                }
            }
            else if (grace > 0f)
            {
                grace -= dt;
                // Grace ends on the first clear frame or after 0.75s, whichever comes first.
                // Finish handles a position that is still blocked.
                if (!Placement.Solid(pos, rad) || grace <= 0f)
                {
                    this.Finish(pos, rad);
                }
            }
        }

        /// <summary>Fly in your walk direction (diagonals normalised).</summary>
        private void FixedUpdate()
        {
            if (player == null || !Phasing || !player.IsMine() || !player.IsActive())
            {
                return;
            }
            GeneralInput input = player.data.input;
            Vector2 d = input != null ? new Vector2(input.direction.x, input.direction.y) : Vector2.zero;
            if (input != null && input.jumpIsPressed)
            {
                // Holding jump forces at least a full upward component, so jump always flies up.
                d.y = Mathf.Max(d.y, 1f);
            }
            // Only lengths above 1 are normalised, so partial stick input keeps its lower speed;
            // (1,1) becomes about (0.71,0.71).
            if (d.sqrMagnitude > 1f)
            {
                d.Normalize();
            }
            // movementSpeed 3 clamps to 2 for 28 u/s; 0.2 clamps to 0.5 for 7 u/s.
            float spd = Speed * Mathf.Clamp(player.data.stats.movementSpeed, 0.5f, 2f);
            player.SetVelocity(d * spd);
        }

        private void Finish(Vector2 at, float r)
        {
            if (Placement.Solid(at, r)) // still inside a wall: step to an open pocket
            {
                // The position is fixed before the end is sent, so the move comes before the
                // request that restores collision.
                player.Teleport(Placement.OpenNear(at, r));
            }
            NetworkingManager.RPC(typeof(PhaseWalk), nameof(RPCA_End), player.playerID);
        }

        [UnboundRPC]
        private static void RPCA_End(int id)
        {
            PhaseWalk pw = id.GetPlayer().GetEffect<PhaseWalk>();
            if (pw != null)
            {
                pw.End();
            }
        }

        private void End()
        {
            // Captured before clearing, so cooldown and burst follow only a real phase. End on an
            // idle effect only re-solidifies.
            bool wasPhasing = Phasing || this.glow != null;
            this.left = 0f;
            this.grace = 0f;
            if (wasPhasing)
            {
                this.cd = Cooldown;
            }
            this.Solidify();
            if (this.glow != null)
            {
                Destroy(this.glow.gameObject);
            }
            this.glow = null;
            if (this.player != null && wasPhasing)
            {
                ZenFx.Burst(this.player.transform.position, new Color(Col.r, Col.g, Col.b, 0.5f), 2.5f, 0.5f, 0.25f);
            }
        }
    }
}
