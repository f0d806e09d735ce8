/*
 * Gives its owner three hydra heads on curved necks and has them spit homing bolts. On every
 * client the heads are built lazily and reposed each frame from the owner's position and scale.
 * They are torn down when the owner is inactive or dead, on the reset event, and on destroy. On
 * the owner's client a timer picks the first target in range and sends an RPC. Each client
 * receiving it turns the chosen head, lunges it and fires a homing bolt from its mouth.
 */
using System.Linq;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    public class Hydra : StackingEffect
    {
        /// <summary>
        /// Base seconds between spits at one stack.
        /// </summary>
        public const float Every = 1f;
        public const float Range = 16f;
        public const float BoltSpeed = 22f;
        /// <summary>
        /// Fraction of the owner's bullet damage carried by each bolt.
        /// </summary>
        public const float DamageFrac = 0.25f;

        internal static readonly Color Venom = new Color(0.55f, 0.95f, 0.35f, 1f);

        // Three heads hang off their owner's shoulders, each rooted at its own point on the body
        // and reaching out to its own side; the pose is rebuilt every frame.
        private static readonly Vector2[] Base = { new Vector2(-0.45f, 0.55f), new Vector2(0.0f, 0.8f), new Vector2(0.45f, 0.55f) };
        /// <summary>
        /// Head offsets from the player position before scaling, paired by index with Base.
        /// </summary>
        private static readonly Vector2[] Reach = { new Vector2(-1.3f, 1.3f), new Vector2(0.0f, 1.9f), new Vector2(1.3f, 1.3f) };

        private Player player;
        private LineRenderer[] necks;
        private SpriteRenderer[] heads;
        private float timer;
        /// <summary>
        /// Running clock that drives the idle bob.
        /// </summary>
        private float t;
        /// <summary>
        /// Round-robin index of the head that spits next.
        /// </summary>
        private int next;
        /// <summary>
        /// Per-head lunge from 0 to 1, decaying at 4 per second, so a full lunge fades in 0.25
        /// seconds.
        /// </summary>
        private readonly float[] lunge = new float[3];
        /// <summary>
        /// Unit direction each head faces; it also sets the way the head extends during a lunge.
        /// </summary>
        private readonly Vector2[] look = new Vector2[3];

        private void Start()
        {
            player = this.GetComponentInParent<Player>();
            // Paired with the unsubscribe in OnDestroy so the reset event holds no destroyed
            // instance.
            ZenCleanup.OnReset += Hide;
        }

        private void OnDestroy()
        {
            ZenCleanup.OnReset -= Hide;
            DestroyHeads();
        }

        /// <summary>
        /// Nulling the arrays makes the next active Update rebuild through Build.
        /// </summary>
        private void Hide() => DestroyHeads();
        private void DestroyHeads()
        {
            if (necks != null) foreach (LineRenderer lr in necks) if (lr != null) Destroy(lr.gameObject);
            if (heads != null) foreach (SpriteRenderer sr in heads) if (sr != null) Destroy(sr.gameObject);
            necks = null;
            heads = null;
        }

        private void Build()
        {
            necks = new LineRenderer[3];
            heads = new SpriteRenderer[3];

            for (int i = 0; i < 3; i++)
            {
                GameObject line = new GameObject("Zen_HydraNeck");
                // Parented to the shared sprite root, not the player, so every point is set in
                // world space each frame.
                line.transform.SetParent(ZenSprites.Root, false);
                LineRenderer lr = line.AddComponent<LineRenderer>();
                lr.sharedMaterial = Limbs.SpriteMaterial();
                lr.positionCount = 10;
                lr.useWorldSpace = true;
                lr.startColor = new Color(0.2f, 0.45f, 0.24f, 1f).linear;
                lr.endColor = new Color(0.31f, 0.63f, 0.35f, 1f).linear;
                lr.sortingLayerName = "MostFront";
                lr.sortingOrder = 8;
                necks[i] = lr;

                // The head uses sorting order 9, one above the neck's 8, so it draws over its
                // neck.
                heads[i] = ZenSprites.MakeSprite("Zen_HydraHead", ZenSprites.Load("Spr_HydraHead.png", 1.1f), player.transform.position, Color.white, 9);
                look[i] = Vector2.right;
            }
        }

        private void Update()
        {
            if (player == null || Retired) return;
            if (!ZenUtil.IsActive(player) || player.data.dead) { DestroyHeads(); return; }
            // Rebuilds whenever the arrays are null, including after a death or reset.
            if (necks == null) Build();

            float dt = Time.deltaTime;
            // The absolute value keeps a flipped scale from inverting the pose; the 0.6 floor
            // keeps the heads visible on tiny players.
            float s = Mathf.Max(0.6f, Mathf.Abs(player.transform.localScale.x));
            Vector2 pos = player.transform.position;
            t += dt;

            for (int i = 0; i < 3; i++)
            {
                lunge[i] = Mathf.Max(0f, lunge[i] - dt * 4f);
                Vector2 start = pos + Base[i] * s;
                Vector2 bob = new Vector2(Mathf.Sin(t * 2.1f + i * 2f), Mathf.Cos(t * 1.7f + i)) * 0.18f * s;
                // The head sits at its reach point plus the bob, pushed along its look by up to
                // 0.9 times the scale at full lunge.
                Vector2 end = pos + Reach[i] * s + bob + look[i] * (lunge[i] * 0.9f * s);

                // Each head's neck bows up out of its shoulder and over to its own side before it
                // settles at the head.
                Vector2 bow = start + (Vector2.up * 0.9f + Base[i].normalized * 0.3f) * s;
                for (int j = 0; j < 10; j++)
                {
                    float u = j / 9f;
                    // Quadratic Bezier with bow as its control point: u=0 gives start, u=1 gives
                    // end, and u=0.5 gives 0.25 start + 0.5 bow + 0.25 end.
                    Vector2 p = (1f - u) * (1f - u) * start + 2f * (1f - u) * u * bow + u * u * end;
                    necks[i].SetPosition(j, p);
                }
                necks[i].startWidth = 0.2f * s;
                necks[i].endWidth = 0.13f * s;

                SpriteRenderer sr = heads[i];
                sr.transform.position = end;
                sr.transform.localScale = Vector3.one * s;

                Vector2 aim = look[i];
                sr.flipX = aim.x < 0f;
                // The angle is taken against |x| so it stays within ±90, then clamped to ±50 and
                // negated when flipped; aiming straight up gives 90, which is clamped to 50.
                float ang = Mathf.Atan2(aim.y, Mathf.Abs(aim.x)) * Mathf.Rad2Deg;
                sr.transform.rotation = Quaternion.Euler(0f, 0f, aim.x < 0f ? -Mathf.Clamp(ang, -50f, 50f) : Mathf.Clamp(ang, -50f, 50f));
            }

            Vector2 faceTo = ZenUtil.AimDirection(player);
            for (int i = 0; i < 3; i++)
                if (lunge[i] <= 0f) look[i] = Vector2.Lerp(look[i], faceTo, dt * 4f).normalized;

            // Only the owner's client times and picks shots, so each spit comes from one RPC
            // rather than from every client.
            if (!ZenUtil.IsMine(player)) return;
            timer -= dt;
            if (timer > 0f) return;

            // Each stack past the first fires 20% sooner.
            timer = Every * Mathf.Pow(0.8f, Mathf.Max(0, Stacks - 1));
            Player target = ZenUtil.Targets(player, pos, Range, true).FirstOrDefault();
            // The timer is already reset, so with no target the next check waits a full interval.
            if (target == null) return;

            int head = next;
            // Heads take turns in the order 0, 1, 2.
            next = (next + 1) % 3;
            NetworkingManager.RPC(typeof(Hydra), "RPCA_Spit", player.playerID, head, target.playerID);
        }

        [UnboundLib.Networking.UnboundRPC]
        private static void RPCA_Spit(int ownerId, int head, int targetId)
        {
            Player owner = ZenUtil.GetPlayer(ownerId);
            Player target = ZenUtil.GetPlayer(targetId);
            Hydra live = owner != null ? StackingEffect.Live<Hydra>(owner) : null;
            // A client whose heads are not built at the moment fires no bolt.
            if (live == null || target == null || live.heads == null) return;

            Vector2 muzzle = (Vector2)live.heads[head].transform.position;
            Vector2 aim = (Vector2)target.transform.position - muzzle;
            // A target closer than 0.1 units to the head gets a rightward shot instead of a zero
            // vector.
            aim = aim.sqrMagnitude > 0.01f ? aim.normalized : Vector2.right;

            live.look[head] = aim;
            live.lunge[head] = 1f;
            // The bolt starts 0.4 units past the head so it appears at the mouth.
            ZenBolt bolt = ZenBolt.Fire(owner, muzzle + aim * 0.4f, aim * Hydra.BoltSpeed,
                ZenUtil.BulletDamage(owner) * Hydra.DamageFrac, Hydra.Venom, 0.4f);
            bolt.homeOn = target;
            bolt.homing = 2.5f;
            bolt.life = 1.6f;
            ZenFx.Puff(muzzle + aim * 0.4f, new Color(Hydra.Venom.r, Hydra.Venom.g, Hydra.Venom.b, 0.8f), 4, 3f, 0.08f, Hydra.DamageFrac);
        }
    }
}
