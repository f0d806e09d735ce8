/*
 * Lets a dead local player grab a living player with a claw and drag them toward the mouse. One
 * component is shared by every claw, and its Update runs the flow. It first picks the local dead
 * ClawMachine whose owner holds the mouse during a running battle. It then either shows a pulsing
 * reticle at the cursor or, on a click, grabs the player nearest the cursor and sends a grab.
 * While a grab lasts, victimId is 0 or more and Update hands each frame to Hold, which sends
 * throttled pulls and sends a release once any end condition is met.
 */
using HarmonyLib;
using ModdingUtils.Utils;
using System.Linq;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // The Poltergeist's claw: a dead owner aims a reticle with the mouse and clicks a living player to grab them,
    // then drags them toward the mouse until the button is released, the grab time runs out or the battle ends.
    // Single instance drives every grab in the game.
    public class ClawDriver : MonoBehaviour, IZenPersistent
    {
        /// <summary>
        /// The one shared driver; Ensure creates it only when none exists yet.
        /// </summary>
        private static ClawDriver instance;
        private SpriteRenderer reticle;
        /// <summary>
        /// The value -1 means no grab is in progress, and any value of 0 or more routes Update into
        /// Hold.
        /// </summary>
        private int victimId = -1;
        private ClawMachine active;
        /// <summary>
        /// Seconds left in the current grab; it is set to 1.5 when the grab starts and counted down
        /// in Hold.
        /// </summary>
        private float grabLeft;

        public static void Ensure()
        {
            if (instance != null) { return; }
            var go = new GameObject("Zen_ClawDriver");
            go.transform.SetParent(ZenSprites.Root, false);
            instance = go.AddComponent<ClawDriver>();
        }

        private void Update()
        {
            if (reticle == null)
            {
                // The reticle is built on the first Update and starts hidden until a usable claw
                // exists.
                reticle = ZenSprites.MakeSprite("Zen_ClawReticle", ZenSprites.Load("Spr_Claw.png", 1.6f), Vector3.zero, Color.white, 40);
                reticle.transform.SetParent(transform, true);
                reticle.enabled = false;
            }
            // Owner handoff before anything reads reticles or picks grabbers.
            PoltergeistDriver.TrackMouseOwner();
            ClawMachine mine = null;
            // Loops over a copy of All, so changes to All during the loop do not break
            // enumeration.
            foreach (ClawMachine c in ClawMachine.All.ToArray())
            {
                if (c == null || c.owner == null) { continue; }
                // Reset the per-life shot whenever its owner lives.
                if (!c.owner.data.dead) { c.used = false; }
                // If several claws qualify, the last one reached in the loop becomes mine.
                if (ZenUtil.IsMine(c.owner) && c.owner.data.dead && PoltergeistDriver.BattleRunning()
                    && PoltergeistDriver.OwnsTheMouse(c.owner))
                {
                    mine = c;
                }
            }
            bool haveCam = MainCam.instance != null && MainCam.instance.cam != null;
            // During a grab, Hold runs whatever mine is; the reticle stays hidden because it was
            // disabled when the grab began.
            if (victimId >= 0) { Hold(haveCam); return; }
            if (mine == null || mine.used || !haveCam) { reticle.enabled = false; return; }
            Vector2 at = MouseWorld();
            reticle.enabled = true;
            reticle.transform.position = at;
            // Alpha swings between 0.3 and 0.8 as the sine moves from -1 to 1.
            reticle.color = new Color(1f, 1f, 1f, 0.55f + 0.25f * Mathf.Sin(Time.time * 6f));
            if (!Input.GetMouseButtonDown(0)) { return; }

            Player grabbed = null;
            float bestSurface = float.MaxValue;
            foreach (Player other in PlayerManager.instance.players)
            {
                if (other == null || other == mine.owner || !ZenUtil.IsActive(other)) { continue; }
                // Distance from the cursor to the target's hit circle; for example, 2 units from
                // the center with radius 1 gives 1, which is inside the 1.4 limit; a cursor inside
                // the circle gives a negative value.
                float surface = Vector2.Distance(at, other.transform.position) - ZenUtil.HitRadius(other);
                if (surface < 1.4f && surface < bestSurface)
                {
                    bestSurface = surface;
                    grabbed = other;
                }
            }
            if (grabbed == null) { return; }
            // used is cleared in Update only while the owner is alive, so each death allows one
            // grab.
            mine.used = true;
            active = mine;
            victimId = grabbed.playerID;
            grabLeft = 1.5f;
            // A zero timer makes the first Hold frame send a pull at once.
            sendTimer = 0f;
            reticle.enabled = false;
            ClawMachine.SendGrab(mine.owner.playerID, victimId, at);
        }

        private void Hold(bool haveCam)
        {
            Player target = ZenUtil.GetPlayer(victimId);
            grabLeft -= Time.deltaTime;
            // The grab ends when the camera is lost, the victim is missing or inactive, the claw
            // is gone, the button is released, the time runs out or the battle stops.
            if (!haveCam || target == null || !ZenUtil.IsActive(target) || active == null
                || !Input.GetMouseButton(0) || grabLeft <= 0f || !PoltergeistDriver.BattleRunning())
            {
                ClawMachine.SendRelease(victimId);
                victimId = -1;
                active = null;
                return;
            }
            sendTimer -= Time.deltaTime;
            if (sendTimer > 0f) { return; }
            // Limits pulls to at most one every 0.05 s, about 20 per second.
            sendTimer = 0.05f;
            ClawMachine.SendPull(victimId, MouseWorld());
        }

        private float sendTimer;

        private static Vector2 MouseWorld()
        {
            var screen = MainCam.instance.cam.ScreenToWorldPoint(Input.mousePosition);
            return new Vector2(screen.x, screen.y);
        }
    }
}
