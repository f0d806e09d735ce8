using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// After death the holder can still play with the cursor: a left click
    /// destroys the map's ground pieces under it.
    ///
    /// The click is sent to every client by RPC; each ghost has its own
    /// cooldown, shorter with more stacks.
    /// </summary>
    public class Poltergeist : StackingEffect
    {
        /// <summary>
        /// With 1 stack the cooldown is 5 s, with 2 it is 4 s, and from 4 stacks on it stays at the
        /// 2 s floor.
        /// </summary>
        public const float BaseCooldown = 5f;
        public const float ClickRadius = 1.2f;

        internal static readonly Color GhostGreen = new Color(0.55f, 1f, 0.7f, 1f);
        internal static readonly HashSet<Poltergeist> All = new HashSet<Poltergeist>();
        internal Player owner;
        internal float cooldownLeft;

        /// <summary>
        /// Assumes Stacks is at least 1.
        /// </summary>
        internal float Cooldown => Mathf.Max(2f, BaseCooldown - (Stacks - 1));

        private void Awake()
        {
            owner = GetComponentInParent<Player>();
            All.Add(this);
            // The first ghost creates the shared driver. Later ghosts reuse it.
            PoltergeistDriver.Ensure();
        }
        private void OnDestroy() => All.Remove(this);

        internal void TryHaunt(Vector2 at)
        {
            if (cooldownLeft > 0f) return;
            // The cooldown is set locally before the RPC, so a repeat click cannot send twice.
            cooldownLeft = Cooldown;
            NetworkingManager.RPC(typeof(Poltergeist), nameof(RPCA_Demolish), at.x, at.y);
        }

        [UnboundRPC]
        private static void RPCA_Demolish(float x, float y)
        {
            Vector2 at = new Vector2(x, y);
            Transform map = null;
            // Any failure while reaching the current map counts as no map, and the click does
            // nothing.
            try { map = MapManager.instance.currentMap.Map.transform; } catch { }
            if (map == null) return;

            bool did = false;
            // ground within the click, never players, only the map's own pieces
            Collider2D[] found = Physics2D.OverlapCircleAll(at, ClickRadius, ZenUtil.GroundMask);
            foreach (Collider2D c in found)
            {
                if (c == null) continue;
                // Only colliders under the current map are destroyed, so ground that belongs to
                // anything else survives.
                if (!c.transform.IsChildOf(map)) continue;
                if (c.GetComponentInParent<Player>() != null) continue;
                Vector3 pos = c.bounds.center;
                ZenFx.Puff(pos, new Color(0.5f, 0.5f, 0.5f), 14, 7f, 0.3f, 0.8f);
                ZenFx.Burst(pos, GhostGreen, 0.5f, 3f, 0.35f);
                // Runs on every client from the same point, so each client removes the same pieces
                // on its own.
                Object.Destroy(c.gameObject);
                did = true;
            }
            // A faint burst shows a miss, so a click on empty space still gives feedback.
            if (!did) ZenFx.Burst((Vector3)at, new Color(GhostGreen.r, GhostGreen.g, GhostGreen.b, 0.4f), 0.3f, 1.4f, 0.25f);
        }
    }

    /// <summary>
    /// The cooldown lives on the Poltergeist components (one per player);
    /// this driver shows the reticle and watches mouse clicks for the
    /// local dead holder.
    /// </summary>
    public class PoltergeistDriver : MonoBehaviour, IZenPersistent
    {
        private static PoltergeistDriver instance;
        /// <summary>
        /// -1 means nobody has moved the mouse yet. OwnsTheMouse then lets any ghost haunt.
        /// </summary>
        private static int mouseOwnerId = -1;

        private UnityEngine.SpriteRenderer reticle;

        public static void Ensure()
        {
            if (instance != null) return;
            GameObject go = new GameObject("Zen_PoltergeistDriver");
            go.transform.SetParent(ZenSprites.Root, false);
            instance = go.AddComponent<PoltergeistDriver>();
        }

        private void Update()
        {
            // The reticle is built lazily on the first Update, not in Ensure.
            if (reticle == null)
            {
                reticle = ZenSprites.MakeSprite("Zen_HauntReticle",
                    ZenSprites.Load("Spr_Haunt.png", 2.64f), Vector3.zero, Color.white, 40);
                reticle.transform.SetParent(transform, true);
                reticle.enabled = false;
            }
            TrackMouseOwner();

            // do I have a ghost that may haunt? (cooldowns tick per ghost)
            Poltergeist ready = null;
            Poltergeist[] ghosts = System.Linq.Enumerable.ToArray(Poltergeist.All); // a copy: the set may change meanwhile
            foreach (Poltergeist g in ghosts)
            {
                if (g == null || g.owner == null) continue; // torn down between the listing and here
                // Cooldowns tick for every listed ghost, including those of other players, but
                // only on this client.
                if (g.cooldownLeft > 0f) g.cooldownLeft -= Time.deltaTime;
                // only whoever TOUCHED the mouse last haunts: three ghosts must
                // not bring down three blocks per click
                if (ZenUtil.IsMine(g.owner) && g.owner.data.dead && BattleRunning() && OwnsTheMouse(g.owner))
                    ready = g;
            }

            // With several qualifying ghosts, the last one in set order wins.
            if (ready == null || MainCam.instance == null || MainCam.instance.cam == null)
            {
                reticle.enabled = false;
                return;
            }
            Vector3 world = MainCam.instance.cam.ScreenToWorldPoint(Input.mousePosition);
            Vector2 at = new Vector2(world.x, world.y);
            reticle.enabled = true;
            reticle.transform.position = at;
            reticle.transform.Rotate(0f, 0f, 60f * Time.deltaTime);

            bool rested = ready.cooldownLeft <= 0f;
            reticle.color = rested ? Color.white : new Color(1f, 1f, 1f, 0.25f);
            // A click only counts on the press frame and only when rested. TryHaunt checks the
            // cooldown again.
            if (rested && Input.GetMouseButtonDown(0))
                ready.TryHaunt(at);
        }

        /// <summary>The last one who actually moved the mouse may haunt with it</summary>
        private static Vector3 lastMouse;
        internal static void TrackMouseOwner()
        {
            Vector3 m = Input.mousePosition;
            // The squared distance must exceed 4, so the mouse must move more than 2 pixels. Tiny
            // jitter does not take over the cursor.
            bool moved = (m - lastMouse).sqrMagnitude > 4f; // held still = unchanged
            lastMouse = m;
            if (!moved || PlayerManager.instance == null) return;
            // the first local, active mouse user owns the cursor now
            foreach (Player pl in PlayerManager.instance.players)
                if (pl != null && ZenUtil.IsMine(pl) && ZenUtil.IsActive(pl) && ZenUtil.UsesMouse(pl))
                { mouseOwnerId = pl.playerID; return; }
        }
        internal static bool OwnsTheMouse(Player ghost)
        {
            if (mouseOwnerId < 0) return true;
            if (mouseOwnerId == ghost.playerID) return true;
            Player other = ZenUtil.GetPlayer(mouseOwnerId);
            // If the recorded owner is gone, remote or inactive, the cursor is free again for this
            // ghost.
            return other == null || !ZenUtil.IsMine(other) || !ZenUtil.IsActive(other);
        }

        /// <summary>True while any player is active (no haunting between rounds)</summary>
        internal static bool BattleRunning()
        {
            if (PlayerManager.instance != null)
                return PlayerManager.instance.players.Any(pl => pl != null && ZenUtil.IsActive(pl));
            return false;
        }
    }
}
