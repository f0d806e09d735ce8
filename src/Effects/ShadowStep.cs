/*
 * When its owner blocks, this ability teleports the player forward along their aim and opens a
 * window in which they can return to where they started. OnBlockOwner picks the target, saves the
 * return point and starts the window. Update counts the window down on the owner's side and calls
 * GoBack on a later shield press. Both moves go through the same RPC, which teleports the player
 * and plays the effects at each end.
 */
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    public class ShadowStep : BlockAbility
    {
        internal static readonly Color Shade = new Color(0.35f, 0.2f, 0.55f, 1f);

        public const float Distance = 15f;
        public const float ReturnWindow = 3f;

        private int returnFrame = -1;
        private float stepTime = -10f;
        private Vector2 backPos;
        private float windowLeft;

        protected override float BaseCooldown => 0f;

        protected override bool OnBlockOwner()
        {
            // GoBack stamps returnFrame, so a block that arrives in the same frame as a return
            // does not start a new step.
            if (Time.frameCount == returnFrame) return false;

            // While a window is open, a block can only return the player and never steps again.
            if (this.windowLeft > 0f)
            {
                // Ignore blocks in the first 150ms after stepping.
                if (Time.time - this.stepTime >= 0.15f) GoBack();
                return false;
            }

            Vector2 from = this.player.transform.position;
            Vector2 dir = this.player.data.aimDirection;
            // With no usable aim direction, the step goes to the right.
            if (dir.sqrMagnitude < 0.01f) dir = Vector2.right;
            dir.Normalize();

            // Probe along the aim direction and keep the farthest spot clear of ground.
            Vector2 target = from, probe = from;
            float step = 1.5f;
            // Ten probes 1.5 units apart test points 1.5 to 15 units out. Any clear probe replaces
            // the target, even past a blocked one.
            for (int i = 0; i < 10; i++)
            {
                probe += dir * step;
                if (Physics2D.OverlapCircle(probe, 0.5f, ZenUtil.GroundMask) == null)
                    target = probe;
            }

            // If every probe hit ground, the target stays at the start, so nothing happens and no
            // window opens.
            if ((target - from).sqrMagnitude < 0.01f) return false;

            backPos = from;
            windowLeft = ReturnWindow;
            this.stepTime = Time.time;
            NetworkingManager.RPC(typeof(ShadowStep), nameof(RPCA_Step),
                this.player.playerID, from.x, from.y, target.x, target.y);

            return false;
        }

        protected override void Update()
        {
            base.Update();
            // Only the owner's copy counts down and reads input. Other clients only see the RPC.
            if (this.player == null || !ZenUtil.IsMine(this.player)) return;
            if (this.windowLeft <= 0f) return;

            this.windowLeft -= Time.deltaTime;
            // An inactive player loses the window without returning.
            if (!ZenUtil.IsActive(this.player))
            {
                this.windowLeft = 0f;
            }
            else if (Time.time - this.stepTime >= 0.15f
                && this.player.data.input != null
                && this.player.data.input.shieldWasPressed)
            {
                GoBack();
            }
        }

        private void GoBack()
        {
            this.windowLeft = 0f;
            this.returnFrame = Time.frameCount;
            // The effects start from wherever the player is now, not from the step target.
            Vector2 from = this.player.transform.position;
            NetworkingManager.RPC(typeof(ShadowStep), nameof(RPCA_Step),
                this.player.playerID, from.x, from.y, backPos.x, backPos.y);
        }

        protected override void ResetSpawns()
        {
            // A reset closes the window, so a pending return is dropped.
            this.windowLeft = 0f;
        }

        [UnboundRPC]
        private static void RPCA_Step(int ownerId, float fx, float fy, float tx, float ty)
        {
            Player player = ZenUtil.GetPlayer(ownerId);
            if (player == null) return;

            Vector2 from = new Vector2(fx, fy);
            Vector2 to = new Vector2(tx, ty);

            ZenFx.Burst(from, Shade, 0.5f, 2.6f, 0.30f);
            ZenFx.Puff(from, new Color(0.25f, 0.15f, 0.4f, 0.8f), 10, 4f, 0.2f, 0.5f);
            ZenUtil.Teleport(player, to);
            ZenFx.Burst(to, Shade, 0.5f, 2.6f, 0.30f);
            ZenFx.Puff(to, new Color(0.25f, 0.15f, 0.4f, 0.8f), 10, 4f, 0.2f, 0.5f);
        }
    }
}
