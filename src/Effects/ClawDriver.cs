/*
 * Lets the local player, while dead during a running battle and holding the mouse, use their
 * ClawMachine once to grab a living player and drag them toward the cursor. Each frame Update
 * refreshes the claws' used flags and looks for the local claw. With no grab in progress it shows
 * a pulsing reticle at the cursor, and on a left click it picks the nearest target and sends a
 * grab. While victimId is set, Hold runs instead and streams pull positions until the grab is
 * released.
 */
using System.Linq;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects;

public class ClawDriver : MonoBehaviour, IZenPersistent
{
    private static ClawDriver instance;
    /// <summary>
    /// -1 means no grab; any other value sends Update straight into Hold.
    /// </summary>
    private int victimId = -1;
    private SpriteRenderer reticle;
    private ClawMachine active;
    private float grabLeft;
    private float sendTimer;

    /// <summary>
    /// Creates the one driver under ZenSprites.Root; later calls return early while it still
    /// exists.
    /// </summary>
    public static void Ensure()
    {
        if (instance != null) { return; }
        GameObject go = new GameObject("Zen_ClawDriver");
        go.transform.SetParent(ZenSprites.Root, false);
        instance = go.AddComponent<ClawDriver>();
    }

    private void Update()
    {
        if (reticle == null)
        {
            reticle = ZenSprites.MakeSprite("Zen_ClawReticle", ZenSprites.Load("Spr_Claw.png", 1.6f), Vector3.zero, Color.white, 40);
            reticle.transform.SetParent(transform, true);
            reticle.enabled = false;
        }

        PoltergeistDriver.TrackMouseOwner();

        ClawMachine mine = null;
        // Iterates a copied array, so the claw collection can change during the loop.
        foreach (ClawMachine m in ClawMachine.All.ToArray())
        {
            if (m == null || m.owner == null) { continue; }
            // A claw becomes usable again once its owner is alive, so each death allows one grab.
            if (!m.owner.data.dead) { m.used = false; }
            if (ZenUtil.IsMine(m.owner) && m.owner.data.dead)
            {
                if (PoltergeistDriver.BattleRunning())
                {
                    if (PoltergeistDriver.OwnsTheMouse(m.owner)) { mine = m; }
                }
            }
        }

        bool haveCam = MainCam.instance != null && MainCam.instance.cam != null;

        if (victimId >= 0)
        {
            Hold(haveCam);
            return;
        }

        if (mine == null || mine.used || !haveCam)
        {
            reticle.enabled = false;
            return;
        }

        Vector2 world = MouseWorld();
        reticle.enabled = true;
        reticle.transform.position = world;
        // Alpha swings between 0.3 and 0.8, about one cycle per second.
        reticle.color = new Color(1f, 1f, 1f, 0.55f + 0.25f * Mathf.Sin(Time.time * 6f));

        if (!Input.GetMouseButtonDown(0))
        {
            return;
        }

        Player target = null;
        float best = float.MaxValue;
        foreach (Player p in PlayerManager.instance.players)
        {
            if (p == null || p == mine.owner || !ZenUtil.IsActive(p)) { continue; }
            // Distance is measured to the target's edge: a centre 2.0 away with hit radius 1.0
            // gives 1.0, under the 1.4 limit, so that player can be picked.
            float d = Vector2.Distance(world, p.transform.position) - ZenUtil.HitRadius(p);
            if (d < 1.4f && d < best)
            {
                best = d;
                target = p;
            }
        }
        if (target == null) { return; }

        mine.used = true;
        active = mine;
        victimId = target.playerID;
        // A grab lasts at most 1.5 seconds; a sendTimer of 0 makes the first Hold frame send a
        // pull at once.
        grabLeft = 1.5f;
        sendTimer = 0f;
        reticle.enabled = false;
        ClawMachine.SendGrab(mine.owner.playerID, victimId, world);
    }

    private void Hold(bool haveCam)
    {
        Player p = ZenUtil.GetPlayer(victimId);
        grabLeft -= Time.deltaTime;

        // Any one of these releases the grab: lost camera, missing or inactive victim, no active
        // claw, released button, timeout, or battle over.
        bool drop = !haveCam || p == null || !ZenUtil.IsActive(p) || active == null ||
            !Input.GetMouseButton(0) || grabLeft <= 0f || !PoltergeistDriver.BattleRunning();
        if (drop)
        {
            ClawMachine.SendRelease(victimId);
            victimId = -1;
            active = null;
            return;
        }

        sendTimer -= Time.deltaTime;
        if (sendTimer > 0f) { return; }
        // Pulls go out at most every 0.05 seconds, about twenty a second, rather than every frame.
        sendTimer = 0.05f;
        ClawMachine.SendPull(victimId, MouseWorld());
    }

    private static Vector2 MouseWorld()
    {
        Vector3 w = MainCam.instance.cam.ScreenToWorldPoint(Input.mousePosition);
        return new Vector2(w.x, w.y);
    }
}
