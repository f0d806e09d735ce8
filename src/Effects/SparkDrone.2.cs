/*
 * Each copy of this component circles its player and, on the owning client only, zaps the nearest
 * visible enemy within Range every Cooldown seconds. The owner applies damage directly unless the
 * target is blocking, then broadcasts RPCA_Zap. Every peer, the owner included, then draws the
 * bolt from the drone with the same index among that player's drones. The drones of one player
 * spread evenly around the orbit by that same index. The hull sprite and the line material are
 * built once and shared by all drones.
 */
using Photon.Pun;
using ModdingUtils.Utils;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using System;
using System.Linq;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    public class SparkDrone : MonoBehaviour
    {
        public const float Damage = 20f;
        public const float Cooldown = 2f; // one shot every 2s
        public const float Range = 12f;

        private static readonly Color SparkColor = new Color(0.35f, 0.9f, 1f, 1f);
        private const float OrbitRadius = 1.6f;
        private const float OrbitSpeed = 120f; // degrees/second
        private const float DroneSize = 0.45f; // final world size target
        private Player owner;
        private SpriteRenderer body;
        private LineRenderer zapLine;
        private float cooldownTimer;
        private float zapFade;

        // Shared across every drone clone (several copies of the card all run this effect).
        private static Sprite droneSprite;
        private static Material lineMaterial;

        private void Start()
        {
            // The drone has to sit under a Player in the hierarchy; without one it removes itself.
            owner = GetComponentInParent<Player>();
            if (owner == null)
            {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }

            // Starting with a full cooldown means the first shot comes no sooner than 2 s after
            // the drone appears.
            cooldownTimer = Cooldown;
            BuildVisuals();
        }

        private void Update()
        {
            if (owner == null) return;

            // The index among the owner's drones sets both the orbit offset and which drone
            // RPCA_Zap draws from. With three drones the offsets are 0, 120 and 240 degrees, and
            // all of them turn 120 degrees per second.
            SparkDrone[] all = owner.GetComponentsInChildren<SparkDrone>();
            int droneIndex = Array.IndexOf(all, this);
            float angle = (Time.time * OrbitSpeed + 360f * droneIndex / Mathf.Max(1, all.Length)) * Mathf.Deg2Rad;
            Vector3 ownerPosition = owner.transform.position;
            transform.position = ownerPosition + new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * OrbitRadius;

            // Dividing by the owner's world scale keeps the drone about 0.45 units wide in the
            // world: an owner scaled 1.5 gives a local scale of 0.3. The 0.01 floor avoids
            // dividing by zero.
            float ownerScale = Mathf.Max(0.01f, owner.transform.lossyScale.x);
            transform.localScale = Vector3.one * (DroneSize / ownerScale);

            // The fade runs before the alive check, so a bolt already shown still fades out while
            // the owner is dead.
            UpdateZapFade();

            bool alive = PlayerStatus.PlayerAliveAndSimulated(owner);
            body.enabled = alive;
            if (!alive)
            {
                // Dead: the drone hides and its cooldown starts over.
                cooldownTimer = Cooldown;
                return;
            }

            cooldownTimer -= Time.deltaTime;
            if (cooldownTimer > 0f)
                return;

            // Only the owner may compute/send the zap. Offline mode counts as "mine".
            if (!PhotonNetwork.OfflineMode && !owner.data.view.IsMine)
                return;

            Player target = FindTarget();
            if (target == null)
            {
                // When nothing is in range, the drone scans again every 0.1s and
                // fires the moment a target comes in range. The 2s cooldown
                // starts only at the actual shot.
                cooldownTimer = 0.1f;
                return;
            }
            cooldownTimer = Cooldown;

            // A blocking target still costs the full cooldown and still gets the RPC, but takes no
            // damage. The bolt is then drawn short and white.
            bool blocked = target.data.block.IsBlocking();
            // Only the owner applies damage; remote clients just see the visual.
            if (!blocked)
            {
                // The damage vector points from the drone to the target with length Damage, i.e.
                // 20 along that direction.
                Vector2 direction = ((Vector2)(target.transform.position - transform.position)).normalized;
                target.data.healthHandler.CallTakeDamage(
                    direction * Damage,
                    target.transform.position,
                    owner.data.weaponHandler.gun.gameObject,
                    owner
                );
            }

            // The RPC carries IDs and an index rather than positions, so each peer looks up the
            // drone and target itself and draws at their local positions.
            NetworkingManager.RPC(typeof(SparkDrone), nameof(RPCA_Zap), owner.playerID, droneIndex, target.playerID, blocked);
        }

        // --- Targeting ---
        // The nearest living enemy in range with line of sight.
        private Player FindTarget()
        {
            // Candidates must be on another team, alive and simulated, within 12 units, and
            // visible from the drone's own spot rather than the owner's. The closest one wins, and
            // null means none qualified.
            Vector2 from = transform.position;
            return PlayerManager.instance.players
                .Where(p => p != null
                    && p.teamID != owner.teamID
                    && PlayerStatus.PlayerAliveAndSimulated(p)
                    && Vector2.Distance(from, p.transform.position) <= Range
                    && PlayerManager.instance.CanSeePlayer(from, p).canSee)
                .OrderBy(p => Vector2.Distance(from, p.transform.position))
                .FirstOrDefault();
        }

        // --- RPC (executed on all peers) ---
        [UnboundRPC]
        private static void RPCA_Zap(int ownerId, int droneIndex, int targetId, bool blocked)
        {
            // Players are looked up by ID on the receiving peer; if either one is missing, the zap
            // is dropped.
            Player ownerPlayer = PlayerManager.instance.players.FirstOrDefault(p => p.playerID == ownerId);
            Player target = PlayerManager.instance.players.FirstOrDefault(p => p.playerID == targetId);
            if (ownerPlayer == null || target == null) return;

            SparkDrone[] drones = ownerPlayer.GetComponentsInChildren<SparkDrone>();
            if (drones.Length == 0) return;

            // Clamping keeps the index valid if this peer lists fewer drones for the owner; in
            // that case the last drone draws the bolt.
            drones[Mathf.Clamp(droneIndex, 0, drones.Length - 1)].ShowZap(target.transform.position, blocked);
        }

        private void ShowZap(Vector3 targetPosition, bool blocked)
        {
            if (zapLine == null) return;

            Vector3 from = transform.position;
            // A blocked bolt stops 85% of the way, short of the target.
            Vector3 to = blocked
                ? Vector3.Lerp(from, targetPosition, 0.85f)
                : targetPosition;

            // Seven points split the bolt into six even steps. Both ends stay fixed, and the five
            // inner points shift sideways by up to 0.35 units along the perpendicular in the XY
            // plane, so each zap gets a new jagged shape.
            zapLine.positionCount = 7;
            Vector3 direction = (to - from);
            Vector3 perpendicular = Vector3.Cross(direction, Vector3.forward).normalized;
            for (int i = 0; i < 7; i++)
            {
                float t = i / 6f;
                float wobble = (i == 0 || i == 6) ? 0f : UnityEngine.Random.Range(-0.35f, 0.35f);
                zapLine.SetPosition(i, Vector3.Lerp(from, to, t) + perpendicular * wobble);
            }

            Color lineColor = blocked ? new Color(1f, 1f, 1f, 1f) : SparkColor;
            zapLine.startColor = lineColor;
            zapLine.endColor = lineColor;
            zapLine.enabled = true;
            // 0.18 s is the bolt's lifetime, and UpdateZapFade divides by the same value.
            zapFade = 0.18f;
        }

        private void UpdateZapFade()
        {
            if (zapLine == null || !zapLine.enabled) return;

            zapFade -= Time.deltaTime;
            if (zapFade <= 0f)
            {
                zapLine.enabled = false;
                return;
            }

            Color clear = zapLine.startColor;
            // Alpha falls linearly with the time left, e.g. 0.09 s left gives 0.5. The hue set by
            // ShowZap is kept.
            clear.a = Mathf.Clamp01(zapFade / 0.18f);
            zapLine.startColor = clear;
            zapLine.endColor = clear;
        }

        // --- Visuals ---
        // A glowing hull sprite plus a separate thin zap line.
        private void BuildVisuals()
        {
            // The hull sits on the MostFront layer at order 10, and the bolt at order 11 draws
            // above it.
            body = gameObject.AddComponent<SpriteRenderer>();
            body.sprite = GetDroneSprite();
            body.color = SparkColor;
            body.sortingLayerName = "MostFront";
            body.sortingOrder = 10;

            // --- Beam visual ---
            // A separate child renderer for the zap line.
            GameObject zapObject = new GameObject("Zen_SparkZap");
            // Although this object is parented to the drone, the line uses world space, so its
            // points ignore the drone's position and scale.
            zapObject.transform.SetParent(transform, false);
            zapLine = zapObject.AddComponent<LineRenderer>();
            zapLine.useWorldSpace = true;
            zapLine.material = GetLineMaterial();
            zapLine.startWidth = 0.12f;
            zapLine.endWidth = 0.06f;
            zapLine.numCapVertices = 2;
            zapLine.sortingLayerName = "MostFront";
            zapLine.sortingOrder = 11;
            zapLine.enabled = false;
        }

        // The hull is a solid disc + a soft halo + a thin bright ring.
        private static Sprite GetDroneSprite()
        {
            // The sprite is built on the first call; every later drone reuses the cached one.
            if (droneSprite != null) return droneSprite;

            const int pixels = 64;
            Texture2D tex = new Texture2D(pixels, pixels, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;

            float center = pixels * 0.5f;
            for (int y = 0; y < pixels; y++)
            {
                for (int x = 0; x < pixels; x++)
                {
                    float distance = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f),
                                                      new Vector2(center, center)) / center; // 0..1: center..edge
                    // The solid disc reuses DroneSize as its radius: 0.45 of the half width, about
                    // 14 of the 32 pixels.
                    float body = distance < DroneSize ? 1f : 0f;            // solid disc
                    float glow = Mathf.Clamp01(1f - distance) * 0.8f;                 // fading halo (inside only)
                    float ring = Mathf.Abs(distance - 0.62f) < 0.05f ? 1f : 0f;      // thin bright stroke

                    // Worked pixel: at distance 0.5 the disc and ring are off and glow is 0.4, so
                    // alpha is 0.16 and light is 0.6. At 0.62 the ring gives alpha 1 and light 1.
                    // The grey-white texture is then tinted by body.color.
                    float alpha = Mathf.Clamp01(Mathf.Max(body, Mathf.Max(glow * glow, ring)));
                    float light = 0.6f + 0.4f * Mathf.Max(body, ring);               // bright core/ring, softer glow
                    tex.SetPixel(x, y, new Color(light, light, light, alpha));
                }
            }
            tex.Apply();

            // At 64 pixels per unit the 64-pixel sprite is one world unit wide, so the transform
            // scale alone sets its world size.
            droneSprite = Sprite.Create(tex, new Rect(0f, 0f, pixels, pixels),
                new Vector2(0.5f, 0.5f), pixels);
            return droneSprite;
        }

        private static Material GetLineMaterial()
        {
            if (lineMaterial != null) return lineMaterial;

            // If Sprites/Default is not found, the second shader is used.
            lineMaterial = new Material(
                Shader.Find("Sprites/Default")
                ?? Shader.Find("Legacy Shaders/Particles/Alpha Blended Premultiply"));
            return lineMaterial;
        }
    }
}
