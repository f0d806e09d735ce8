using System.Collections.Generic;
using System.Linq;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Poltergeist: while you are dead, a reticle follows your mouse and a
    /// click destroys the map pieces under it. The cooldown shortens with
    /// extra copies.
    ///
    /// With several local players there is one reticle: it belongs to the
    /// player who last moved the mouse.
    /// </summary>
    public class Poltergeist : StackingEffect
    {
        public const float BaseCooldown = 5f;
        public const float ClickRadius = 1.2f;

        internal static readonly Color GhostGreen = new Color(0.55f, 1f, 0.7f, 1f);

        // Every live instance, ticked by the driver.
        internal static readonly HashSet<Poltergeist> All = new HashSet<Poltergeist>();

        internal Player owner;
        internal float cooldownLeft;

        /// <summary>
        /// One copy gives 5 s, two give 4 s, three give 3 s, and four or more stay at the 2 s
        /// floor.
        /// </summary>
        internal float Cooldown =>
            UnityEngine.Mathf.Max(2f, BaseCooldown - (Stacks - 1));

        void Awake()
        {
            // The owner may be null, and the driver skips ghosts without one.
            owner = GetComponentInParent<Player>();
            All.Add(this);
            // The first ghost creates the shared driver.
            PoltergeistDriver.Ensure();
        }

        void OnDestroy() { All.Remove(this); }

        internal void TryHaunt(Vector2 at)
        {
            if (cooldownLeft > 0f) return;
            // The cooldown exists only on this client and is set before the RPC is sent.
            cooldownLeft = Cooldown;
            // Only the point is sent, so every client destroys the same pieces itself.
            NetworkingManager.RPC(typeof(Poltergeist), nameof(RPCA_Demolish), at.x, at.y);
        }

        [UnboundRPC]
        static void RPCA_Demolish(float x, float y)
        {
            Vector2 at = new Vector2(x, y);

            Transform mapRoot = null;
            // A null anywhere in this chain throws, and then no map means nothing is destroyed.
            try { mapRoot = MapManager.instance.currentMap.Map.transform; } catch { }
            if (mapRoot == null) return;

            bool struck = false;
            foreach (Collider2D hit in Physics2D.OverlapCircleAll(at, ClickRadius, ZenUtil.GroundMask))
            {
                if (hit == null) continue;
                // Map pieces only, never a player.
                if (!hit.transform.IsChildOf(mapRoot)) continue;
                if (hit.GetComponentInParent<Player>() != null) continue;

                // Effects play at each piece's centre, not at the click point.
                Vector3 at0 = hit.bounds.center;
                ZenFx.Puff(at0, new Color(0.5f, 0.5f, 0.5f), 14, 7f, 0.3f, 0.8f);
                ZenFx.Burst(at0, GhostGreen, 0.5f, 3f, 0.35f);
                Destroy(hit.gameObject);
                struck = true;
            }

            // A miss still shows a faint burst at the click point.
            if (!struck)
                ZenFx.Burst(at, new Color(GhostGreen.r, GhostGreen.g, GhostGreen.b, 0.4f),
                    0.3f, 1.4f, 0.25f);
        }
    }

    /// <summary>
    /// Lives outside the ghost so it is created and cleaned up on its own terms.
    /// </summary>
    public class PoltergeistDriver : MonoBehaviour, IZenPersistent
    {
        static PoltergeistDriver instance;
        SpriteRenderer reticle;
        static int mouseOwnerId = -1;
        static Vector3 lastMouse;

        public static void Ensure()
        {
            // Unity's null check is also true for a destroyed driver, so a new one is built.
            if (instance != null) return;
            var go = new GameObject("Zen_PoltergeistDriver");
            go.transform.SetParent(ZenSprites.Root, false);
            instance = go.AddComponent<PoltergeistDriver>();
        }

        void Update()
        {
            // If the reticle is destroyed, it is rebuilt on the next frame.
            if (reticle == null)
            {
                reticle = ZenSprites.MakeSprite("Zen_HauntReticle",
                    ZenSprites.Load("Spr_Haunt.png", 2.64f), Vector3.zero, Color.white, 40);
                reticle.transform.SetParent(transform, true);
                reticle.enabled = false;
            }

            TrackMouseOwner();

            // Every cooldown ticks; the reticle goes to a local dead ghost
            // that owns the mouse.
            Poltergeist active = null;
            // Looping over a copy means changes to All cannot break the enumeration.
            foreach (Poltergeist g in Poltergeist.All.ToArray())
            {
                if (g == null || g.owner == null) continue;
                // Every ghost's cooldown ticks, dead or alive, local or remote. Readiness checks
                // for <= 0.
                if (g.cooldownLeft > 0f) g.cooldownLeft -= Time.deltaTime;

                // If several ghosts qualify, the last one in the set gets the reticle.
                if (ZenUtil.IsMine(g.owner) && g.owner.data.dead
                    && BattleRunning() && OwnsTheMouse(g.owner))
                    active = g;
            }

            if (active == null || MainCam.instance == null || MainCam.instance.cam == null)
            {
                reticle.enabled = false;
                return;
            }

            Vector3 mouse = MainCam.instance.cam.ScreenToWorldPoint(Input.mousePosition);
            Vector2 point = new Vector2(mouse.x, mouse.y);

            reticle.enabled = true;
            reticle.transform.position = point;
            reticle.transform.Rotate(0f, 0f, 60f * Time.deltaTime);

            bool ready = active.cooldownLeft <= 0f;
            // The reticle fades to 0.25 alpha while the ghost is cooling down.
            reticle.color = ready
                ? Color.white
                : new Color(1f, 1f, 1f, 0.25f);

            if (ready && Input.GetMouseButtonDown(0))
                active.TryHaunt(point);
        }

        // Ownership only changes when the mouse moves more than two pixels.

        internal static void TrackMouseOwner()
        {
            Vector3 mouse = Input.mousePosition;
            // A squared length over 4 means the mouse moved more than 2 pixels.
            bool moved = (mouse - lastMouse).sqrMagnitude > 4f;
            lastMouse = mouse;
            if (!moved || PlayerManager.instance == null) return;

            // A player only counts if their input scheme actually uses the mouse—
            // a keyboard player nearby must not steal the cursor.
            foreach (Player p in PlayerManager.instance.players)
            {
                // The first qualifying player in the list takes the mouse.
                if (p != null && ZenUtil.IsMine(p) && ZenUtil.IsActive(p) && ZenUtil.UsesMouse(p))
                {
                    mouseOwnerId = p.playerID;
                    return;
                }
            }
        }

        // Anyone may use the mouse while its owner is unset, gone, remote or
        // inactive.

        internal static bool OwnsTheMouse(Player ghost)
        {
            if (mouseOwnerId < 0) return true;
            if (mouseOwnerId == ghost.playerID) return true;

            Player owner = ZenUtil.GetPlayer(mouseOwnerId);
            // Ownership falls back to anyone when the recorded owner cannot use the mouse here.
            return owner == null || !ZenUtil.IsMine(owner) || !ZenUtil.IsActive(owner);
        }

        internal static bool BattleRunning()
        {
            // True while any player is active.
            return PlayerManager.instance != null && PlayerManager.instance.players.Any(pl => pl != null && ZenUtil.IsActive(pl));
        }
    }
}
