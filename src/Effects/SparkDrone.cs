/*
 * Gives a player orbiting drones that periodically zap a nearby enemy for a share of its current
 * health. Each copy of the component finds its own slot in the orbit from its position among the
 * owner's SparkDrone children, and each counts down its own cooldown every frame. Only the owner's
 * machine, or any machine when offline, picks a target and applies damage. It then sends an RPC
 * with player ids and the drone's index, so every machine draws the beam from the matching drone.
 * The sprite and the line material are built once and shared by all drones.
 */
using System;
using System.Linq;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using ModdingUtils.Utils;

namespace EvtaLix.Effects
{
    /// <summary>
    /// One drone per stack, orbiting its owner. Every two seconds it zaps the nearest enemy it can
    /// see in range for 10% of that enemy's current health. A zap into a block fizzles.
    ///
    /// The damage is computed against the target's health when the zap lands. It is dealt on the
    /// owner's machine through <see cref="Damagable.CallTakeDamage"/>, and the beam is shown on
    /// every machine through an RPC.
    /// </summary>
    public class SparkDrone : MonoBehaviour
    {
        /// <summary>
        /// A fraction of the target's current health, not its maximum: an enemy at 80 health takes
        /// 8.
        /// </summary>
        public const float MaxHpFraction = 0.10f;
        /// <summary>
        /// Seconds between zaps; this is also the wait after spawning or reviving.
        /// </summary>
        public const float Cooldown      = 2.0f;
        /// <summary>
        /// Maximum distance in world units from the drone, not from the owner, to a target.
        /// </summary>
        public const float Range         = 24f;
        private const float OrbitRadius  = 1.6f;
        /// <summary>
        /// Degrees per second, so one full lap takes 3 seconds.
        /// </summary>
        private const float OrbitSpeed   = 120f;
        private const float DroneSize    = 0.45f;

        private Player owner;
        private SpriteRenderer body;
        private LineRenderer    zapLine;
        private float           cooldownTimer;
        /// <summary>
        /// Seconds left on the visible beam, counted down from 0.18 in UpdateZapFade.
        /// </summary>
        private float           zapFade;

        private static readonly Color SparkColor = new Color(0.35f, 0.9f, 1f, 1f);

        void Start()
        {
            // Without a Player parent the drone removes itself.
            owner = GetComponentInParent<Player>();
            if (owner == null) { Destroy(gameObject); return; }
            cooldownTimer = Cooldown;
            BuildVisuals();
        }

        void Update()
        {
            if (owner == null) { return; }

            // Several stacks add several copies of this script; each takes its own slot in the orbit.
            var drones = owner.GetComponentsInChildren<SparkDrone>();
            // Slots are spread evenly: with three drones the offsets are 0, 120 and 240 degrees.
            int index  = Array.IndexOf(drones, this);
            float angle = (Time.time * OrbitSpeed + 360f * index / Mathf.Max(1, drones.Length)) * Mathf.Deg2Rad;

            // Placed in world space so the orbit does not turn with the player.
            var center = owner.transform.position;
            transform.position = center + new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * OrbitRadius;
            // Divides by the owner's world scale so the drone keeps the same world size however
            // the player is scaled. The floor of 0.01 avoids dividing by zero.
            float owner_scale = Mathf.Max(0.01f, owner.transform.lossyScale.x);
            transform.localScale = Vector3.one * (DroneSize / owner_scale);

            UpdateZapFade();

            bool alive = PlayerStatus.PlayerAliveAndSimulated(owner);
            body.enabled = alive;
            // While the owner is dead or not simulated, the drone hides and its cooldown refills,
            // so a revived owner waits the full 2 seconds.
            if (!alive) { cooldownTimer = Cooldown; return; }

            cooldownTimer -= Time.deltaTime;
            if (cooldownTimer > 0f) { return; }

            // Only the owner's machine, or an offline game, continues past this point.
            if (!PhotonNetwork.OfflineMode && !owner.data.view.IsMine) { return; }

            var target = FindTarget();
            // With no valid target it retries every 0.1 seconds instead of waiting a full
            // cooldown.
            if (target == null) { cooldownTimer = 0.1f; return; }

            cooldownTimer = Cooldown;

            // A blocked zap deals nothing but is still broadcast, so every machine shows the
            // fizzle.
            bool blocked = target.data.block.IsBlocking();
            if (!blocked)
            {
                var direction = ((Vector2)(target.transform.position - transform.position)).normalized;
                // The damage vector has a magnitude of current health times 0.1 and points from
                // the drone to the target.
                target.data.healthHandler.CallTakeDamage(
                    direction * (target.data.health * MaxHpFraction),
                    target.transform.position,
                    owner.data.weaponHandler.gun.gameObject,
                    owner,
                    true);
            }

            // Every machine draws the beam. The players travel as ids and the drone as an index,
            // so no Unity object crosses the wire.
            NetworkingManager.RPC(typeof(SparkDrone), nameof(RPCA_Zap),
                owner.playerID, index, target.playerID, blocked);
        }

        // Nearest enemy whose body the beam can reach — not just one that is alive in range.
        Player FindTarget()
        {
            // Keeps living enemies on another team that are within Range of the drone and in line
            // of sight, then takes the nearest; returns null if none qualify.
            var from = (Vector2)transform.position;
            return PlayerManager.instance.players
                .Where(p => p != null && p.teamID != owner.teamID && PlayerStatus.PlayerAliveAndSimulated(p))
                .Where(p => Vector2.Distance(from, p.transform.position) <= Range)
                .Where(p => PlayerManager.instance.CanSeePlayer(from, p).canSee)
                .OrderBy(p => Vector2.Distance(from, p.transform.position))
                .FirstOrDefault();
        }

        [UnboundLib.Networking.UnboundRPC]
        private static void RPCA_Zap(int ownerId, int droneIndex, int targetId, bool blocked)
        {
            var source = PlayerManager.instance.players.FirstOrDefault(p => p.playerID == ownerId);
            var target = PlayerManager.instance.players.FirstOrDefault(p => p.playerID == targetId);
            // Drops the zap if either player is unknown on this machine.
            if (source == null || target == null) { return; }

            var drones = source.GetComponentsInChildren<SparkDrone>();
            if (drones.Length == 0) { return; }
            // The index is clamped, so an index past the end draws from the last drone.
            drones[Mathf.Clamp(droneIndex, 0, drones.Length - 1)].ShowZap(target.transform.position, blocked);
        }

        void ShowZap(Vector3 targetPosition, bool blocked)
        {
            // Does nothing before BuildVisuals has run.
            if (zapLine == null) { return; }

            var start = transform.position;
            // A fizzle stops short of the target.
            var end = blocked ? Vector3.Lerp(start, targetPosition, 0.85f) : targetPosition;

            // Seven vertices along the straight line between them, the interior jittered off it.
            zapLine.positionCount = 7;
            // The cross product with forward gives a unit vector in the 2D plane at right angles
            // to the beam, which is the direction of the jitter.
            var perpendicular = Vector3.Cross(end - start, Vector3.forward).normalized;
            const int ArcSegments = 7;
            for (int i = 0; i < ArcSegments; i++)
            {
                float t = i / (float)(ArcSegments - 1);
                // The ends stay fixed on the drone and the target, while the five interior points
                // move up to 0.35 units sideways, rerolled on each zap.
                float jitter = i == 0 || i == ArcSegments - 1 ? 0f : UnityEngine.Random.Range(-0.35f, 0.35f);
                zapLine.SetPosition(i, Vector3.Lerp(start, end, t) + perpendicular * jitter);
            }

            // A fizzle is drawn white, a hit in the spark color.
            var color = blocked ? Color.white : SparkColor;
            zapLine.startColor = color;
            zapLine.endColor = color;
            zapLine.enabled = true;
            zapFade = 0.18f;
        }

        void UpdateZapFade()
        {
            // Fades only while the beam is showing.
            if (zapLine == null || !zapLine.enabled) { return; }
            zapFade -= Time.deltaTime;
            if (zapFade <= 0f) { zapLine.enabled = false; return; }

            var c = zapLine.startColor;
            // Alpha falls linearly with the time left, so 0.09 seconds left gives an alpha of 0.5.
            // The hue stays as ShowZap set it.
            c.a = Mathf.Clamp01(zapFade / 0.18f);
            zapLine.startColor = c;
            zapLine.endColor = c;
        }

        void BuildVisuals()
        {
            body = gameObject.AddComponent<SpriteRenderer>();
            body.sprite = GetDroneSprite();
            body.color = SparkColor;
            body.sortingLayerName = "MostFront";
            body.sortingOrder = 10;

            // The beam lives on a child object but uses world-space points, so it stays where it
            // was drawn while the drone moves on.
            var zap = new GameObject("Zen_SparkZap");
            zap.transform.SetParent(transform, false);
            zapLine = zap.AddComponent<LineRenderer>();
            zapLine.useWorldSpace = true;
            zapLine.material = GetLineMaterial();
            zapLine.startWidth = 0.12f;
            zapLine.endWidth = 0.06f;
            zapLine.numCapVertices = 2;
            zapLine.sortingLayerName = "MostFront";
            // Sorting order 11 puts the beam above the drone body at 10.
            zapLine.sortingOrder = 11;
            zapLine.enabled = false;
        }

        static Sprite droneSprite;
        /// <summary>
        /// Builds the 64 by 64 texture once and caches it statically for all drones.
        /// </summary>
        static Sprite GetDroneSprite()
        {
            if (droneSprite != null) { return droneSprite; }

            var tex = new Texture2D(64, 64, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;
            float r = 32f;
            for (int y = 0; y < 64; y++)
            {
                for (int x = 0; x < 64; x++)
                {
                    // Distance of the pixel center from the texture center, as a fraction of the
                    // 32-pixel radius.
                    float dist = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(r, r)) / r;

                    float core   = dist < 0.45f ? 1f : 0f;
                    float halo   = Mathf.Clamp01(1f - dist) * 0.8f;
                    float orbit  = Mathf.Abs(dist - 0.62f) < 0.05f ? 1f : 0f;

                    // Alpha is the strongest of three parts: a solid core inside 0.45, a ring at
                    // 0.62 plus or minus 0.05, and a squared halo. At a distance of 0.8 the halo
                    // gives 0.16 squared, about 0.026.
                    float alpha = Mathf.Clamp01(Mathf.Max(core, Mathf.Max(halo * halo, orbit)));
                    // Grey 0.6 in the halo and full white on the core and ring, so body.color
                    // tints both.
                    float toneR = 0.6f + 0.4f * Mathf.Max(core, orbit);
                    tex.SetPixel(x, y, new Color(toneR, toneR, toneR, alpha));
                }
            }
            tex.Apply();
            // 64 pixels per unit makes the sprite one world unit wide before DroneSize scaling.
            droneSprite = Sprite.Create(tex, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f), 64f);
            return droneSprite;
        }

        static Material lineMaterial;
        static Material GetLineMaterial()
        {
            if (lineMaterial != null) { return lineMaterial; }
            // Falls back to a second shader if the first is not found, and caches the material
            // after the first call.
            lineMaterial = new Material(Shader.Find("Sprites/Default") ?? Shader.Find("Legacy Shaders/Particles/Alpha Blended Premultiply"));
            return lineMaterial;
        }
    }
}
