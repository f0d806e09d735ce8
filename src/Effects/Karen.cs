/*
 * Summons a runner on a block: it chases an enemy across the ground and then explodes after a
 * short fuse. OnBlockOwner picks the first enemy within 60 units and sends the spawn point, target
 * and fuse time by RPC. Every client builds its own KarenRunner, which has two phases: running
 * toward the target, then a fuse countdown with shaking and flashing. When the fuse ends, only the
 * owner's copy damages enemies and sends the explosion-visuals RPC; every copy then destroys
 * itself.
 */
using HarmonyLib;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    public class Karen : BlockAbility
    {
        public const float CooldownSeconds = 10f;
        public const float RunSpeed = 8f;
        public const float StopDistance = 2.2f;
        public const float Fuse = 1f;
        /// <summary>
        /// With two or more stacks the fuse is shortened to this value instead of Fuse.
        /// </summary>
        public const float FuseExtraCopy = 0.5f;
        public const float BlastRadius = 7f;
        /// <summary>
        /// The blast takes 25% of each hit enemy's max health, so an enemy with 100 max health
        /// loses 25, whatever the owner's bullet damage.
        /// </summary>
        public const float MaxHealthFraction = 0.25f;
        public const float MaxRunTime = 7f;
        public const float Height = 3.2f;

        protected override float BaseCooldown => CooldownSeconds;
        protected override Color PipColor => new Color(1f, 0.85f, 0.4f, 1f);

        protected override bool OnBlockOwner()
        {
            Player target = null;
            foreach (Player p in ZenUtil.Enemies(player, player.transform.position, 60f, false))
            { target = p; break; }
            if (target == null) return false;

            // The runner starts on the ground under the owner, not under the target.
            Vector2 spot = ZenUtil.GroundBelow((Vector2)player.transform.position + Vector2.down * 0.3f, 6f);
            NetworkingManager.RPC(typeof(Karen), nameof(RPCA_Summon), player.playerID, target.playerID,
                                  spot.x, spot.y, Stacks >= 2 ? FuseExtraCopy : Fuse);
            return true;
        }

        [UnboundRPC]
        private static void RPCA_Summon(int ownerId, int targetId, float x, float y, float fuse)
        {
            Player owner = ZenUtil.GetPlayer(ownerId);
            Player target = ZenUtil.GetPlayer(targetId);
            // A missing target is tolerated here: the runner treats a null target as gone and goes
            // straight to its fuse.
            if (owner == null) return;

            SpriteRenderer g = ZenSprites.MakeSprite("Zen_Karen",
                ZenSprites.Load("Spr_Karen1.png", 1.984f), new Vector3(x, y + 1.6f, 0f), Color.white, 15);
            KarenRunner kr = g.gameObject.AddComponent<KarenRunner>();
            kr.Init(owner, target, g, fuse);
            ZenFx.Puff(new Vector2(x, y), Color.white, 6, 4f, 0.18f, 0.5f);
        }

        [UnboundRPC]
        private static void RPCA_Boom(float x, float y)
        {
            Vector2 at = new Vector2(x, y);
            ZenFx.Burst(at, new Color(1f, 0.6f, 0.1f, 0.9f), 0.5f, BlastRadius * 2.2f, 0.4f);
            ZenFx.Burst(at, new Color(1f, 1f, 0.8f, 0.9f), 0.3f, BlastRadius * 1.3f, 0.2f);
            ZenFx.Puff(at, new Color(0.3f, 0.3f, 0.3f), 14, 9f, 0.35f, 0.8f);
        }

        internal static void Boom(Vector2 at)
        {
            NetworkingManager.RPC(typeof(Karen), nameof(RPCA_Boom), at.x, at.y);
        }
    }

    public class KarenRunner : MonoBehaviour
    {
        private Player owner;
        private Player target;
        private SpriteRenderer sr;
        private Sprite frameA, frameB;
        /// <summary>
        /// A negative fuseLeft means the runner is still in its running phase; Update sets it to
        /// fuse once running stops.
        /// </summary>
        private float fuseLeft = -1f;
        private float fuse = Karen.Fuse;
        private float age;
        private float animTimer;
        private bool frame;
        private bool exploded;

        /// <summary>
        /// This must be called right after AddComponent, because Update uses the renderer, the
        /// frames and the fuse time.
        /// </summary>
        public void Init(Player o, Player t, SpriteRenderer renderer, float fuseTime)
        {
            owner = o;
            target = t;
            sr = renderer;
            fuse = fuseTime;
            frameA = ZenSprites.Load("Spr_Karen1.png", 1.984f);
            frameB = ZenSprites.Load("Spr_Karen2.png", 1.984f);
        }

        private void Update()
        {
            if (owner == null || !ZenUtil.IsActive(owner))
            {
                Destroy(gameObject);
                return;
            }
            age += Time.deltaTime;

            if (fuseLeft < 0f)
            {
                // An absent or inactive target counts as gone. The goal is then the runner's own
                // position, which ends the run at once.
                bool targetGone = target == null || !ZenUtil.IsActive(target);
                Vector2 at = transform.position;
                Vector2 goal = targetGone ? at : (Vector2)target.transform.position;
                float dx = goal.x - at.x;

                // Running stops on reaching StopDistance of the target, when the target is gone,
                // or after MaxRunTime. The fuse only starts counting on the next frame.
                if (targetGone || Vector2.Distance(at, goal) <= Karen.StopDistance || age >= Karen.MaxRunTime)
                {
                    fuseLeft = fuse;
                    return;
                }

                // The step is clamped to the remaining horizontal gap, so the runner never passes
                // the target's x; at 60 fps it covers about 0.13 units per frame.
                float step = Mathf.Sign(dx) * Mathf.Min(Mathf.Abs(dx), Karen.RunSpeed * Time.deltaTime);
                float nx = at.x + step;
                // A ray cast from 1.2 above the next x, reaching 6 units down, keeps the runner on
                // the ground, with its centre half its height above the hit point.
                RaycastHit2D ground = Physics2D.Raycast(new Vector2(nx, at.y + 1.2f), Vector2.down, 6f, ZenUtil.GroundMask);
                float ny = ground.collider != null ? ground.point.y + Karen.Height * 0.5f : at.y;
                // If the target is more than 4 units above or below, the runner drifts vertically
                // toward it at 4 units per second.
                if (Mathf.Abs(goal.y - ny) > 4f) ny = Mathf.MoveTowards(ny, goal.y, 4f * Time.deltaTime);
                transform.position = new Vector3(nx, ny, 0f);

                animTimer += Time.deltaTime;
                // The two walk frames alternate every 0.11 s.
                if (animTimer >= 0.11f)
                {
                    animTimer = 0f;
                    frame = !frame;
                    sr.sprite = frame ? frameB : frameA;
                }
                float facing = dx >= 0f ? 1f : -1f;
                // The x scale of +1 or -1 flips the sprite toward the target, and the y scale bobs
                // up to 6% with the sine.
                transform.localScale = new Vector3(facing, 1f + Mathf.Abs(Mathf.Sin(age * 28f)) * 0.06f, 1f);
                transform.rotation = Quaternion.Euler(0f, 0f, -facing * 8f);
                return;
            }

            fuseLeft -= Time.deltaTime;
            // t rises from 0 to 1 as the fuse runs down, increasing the shake, the growth up to
            // 1.35x and the flash rate from 4 to 18 flashes per second.
            float t = 1f - fuseLeft / fuse;
            transform.rotation = Quaternion.Euler(0f, 0f, Random.Range(-10f, 10f) * t);
            float grow = 1f + t * 0.35f;
            // The sign of the x scale set while running is kept, so the runner still faces the
            // same way as it grows.
            transform.localScale = new Vector3(Mathf.Sign(transform.localScale.x) * grow, grow, 1f);
            float flash = Mathf.Repeat(Time.time * (4f + t * 14f), 1f) > 0.5f ? 1f : 0f;
            sr.color = Color.Lerp(Color.white, new Color(1f, 0.25f, 0.2f), flash * t);

            // The exploded flag makes the blast happen once, even if another Update runs before
            // Destroy takes effect.
            if (fuseLeft <= 0f && !exploded)
            {
                exploded = true;
                Vector2 at = transform.position;
                // Damage and the explosion RPC come only from the owner's copy, so each enemy is
                // hit once; the other copies just destroy themselves.
                if (ZenUtil.IsMine(owner))
                {
                    foreach (Player p in ZenUtil.Enemies(owner, at, Karen.BlastRadius, false))
                    {
                        float dmg = p.data.maxHealth * Karen.MaxHealthFraction;
                        // Each enemy is knocked away from the blast centre.
                        ZenUtil.Damage(owner, p, dmg, (Vector2)p.transform.position - at);
                    }
                    Karen.Boom(at);
                }
                Destroy(gameObject);
            }
        }
    }
}
