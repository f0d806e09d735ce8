/*
 * ClawMachine is a stacking card effect that records its owning player, registers itself in a
 * static set and calls ClawDriver.Ensure. Its static Send methods broadcast grab, pull and release
 * RPCs carrying only player IDs and coordinates. On each client the RPCA handlers create, retarget
 * or drop a ClawHeld on the victim. ClawHeld draws a claw and cable above the victim. Only on the
 * client that owns the victim, it pulls the victim toward its target point until it is dropped,
 * the victim goes inactive, or 2.1 seconds pass.
 */
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Effects
{
    public class ClawMachine : StackingEffect
    {
        internal static readonly Color Steel = new Color(0.55f, 0.58f, 0.66f, 1f);

        public const float GrabTime = 1.5f;
        public const float GrabRadius = 1.4f;
        /// <summary>
        /// Pull speed is distance times this factor. For example, a target 3 units away gives speed
        /// 54; 6 units would give 108, which is capped at MaxPull, 90.
        /// </summary>
        public const float PullStrength = 18f;
        public const float MaxPull = 90f;
        public const float SendEvery = 0.05f;

        internal Player owner;
        internal bool used;

        /// <summary>
        /// Lets static code reach every live instance. Awake adds each instance and OnDestroy
        /// removes it.
        /// </summary>
        internal static readonly HashSet<ClawMachine> All = new HashSet<ClawMachine>();

        private void Awake()
        {
            // Found through the parent hierarchy, so it is null if the effect is not under a
            // Player.
            owner = GetComponentInParent<Player>();
            All.Add(this);
            ClawDriver.Ensure();
        }

        private void OnDestroy()
        {
            All.Remove(this);
        }

        #region network

        /// <summary>
        /// Ignores victims that are missing or inactive on this client. The ownerId is passed
        /// through to ClawHeld.Grab.
        /// </summary>
        [UnboundLib.Networking.UnboundRPC] private static void RPCA_Grab(int ownerId, int victimId, float x, float y)
        {
            Player victim = ZenUtil.GetPlayer(victimId);
            if (victim == null || !ZenUtil.IsActive(victim)) return;
            ClawHeld.Grab(victim, ownerId, new Vector2(x, y));
        }

        [UnboundLib.Networking.UnboundRPC] private static void RPCA_Pull(int victimId, float x, float y)
        {
            Player victim = ZenUtil.GetPlayer(victimId);
            // Only retargets a claw that already exists. A pull that arrives before its grab does
            // nothing.
            ClawHeld c = victim != null ? victim.GetComponentInChildren<ClawHeld>() : null;
            if (c != null) c.target = new Vector2(x, y);
        }

        [UnboundLib.Networking.UnboundRPC] private static void RPCA_Release(int victimId)
        {
            Player victim = ZenUtil.GetPlayer(victimId);
            ClawHeld c = victim != null ? victim.GetComponentInChildren<ClawHeld>() : null;
            if (c != null) c.Drop();
        }

        internal static void SendGrab(int ownerId, int victimId, Vector2 at)
        {
            // The method name string must match the RPCA method exactly. Arguments are plain ints
            // and floats so they can be sent over the network.
            NetworkingManager.RPC(typeof(ClawMachine), "RPCA_Grab", ownerId, victimId, at.x, at.y);
        }

        internal static void SendPull(int victimId, Vector2 at)
        {
            NetworkingManager.RPC(typeof(ClawMachine), "RPCA_Pull", victimId, at.x, at.y);
        }

        internal static void SendRelease(int victimId)
        {
            NetworkingManager.RPC(typeof(ClawMachine), "RPCA_Release", victimId);
        }

        #endregion
    }

    // the claw held by the victim, hanging over them and pulling them toward a target point
    public class ClawHeld : MonoBehaviour
    {
        internal Vector2 target;

        private Player victim;
        private float age;
        private SpriteRenderer claw;
        private LineRenderer cable;

        public static void Grab(Player victim, int ownerId, Vector2 at)
        {
            ClawHeld existing = victim.GetComponentInChildren<ClawHeld>();
            // A new grab replaces any claw already on the victim, which also restarts the 2.1
            // second lifetime.
            if (existing != null) Destroy(existing.gameObject);

            GameObject go = new GameObject("Zen_ClawHeld");
            // Parenting to the victim means the holder is destroyed along with the victim.
            go.transform.SetParent(victim.transform, false);
            ClawHeld c = go.AddComponent<ClawHeld>();
            c.victim = victim;
            c.target = at;
        }

        private void Start()
        {
            // Start runs after Grab has set victim. The claw sprite is scaled to 2.4 times the
            // victim's hit radius.
            float r = ZenUtil.HitRadius(victim);
            claw = ZenSprites.MakeSprite("Zen_Claw", ZenSprites.Load("Spr_Claw.png", r * 2.4f), victim.transform.position, Color.white, 30);
            // The cable lives on the claw's GameObject, so destroying the claw in OnDestroy
            // removes both.
            cable = claw.gameObject.AddComponent<LineRenderer>();
            cable.material = ZenSprites.LineMaterial;
            cable.positionCount = 2;
            cable.startWidth = cable.endWidth = 0.12f;
            cable.startColor = cable.endColor = new Color(0.32f, 0.33f, 0.38f, 1f);
            cable.sortingLayerName = "MostFront";
            cable.sortingOrder = 29;
        }

        internal void Drop()
        {
            // Only the owning client zeroes velocity, matching Update, where only that client
            // drives the victim's movement.
            if (victim != null && ZenUtil.IsMine(victim)) ZenUtil.SetVelocity(victim, Vector2.zero);
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            if (claw != null) Destroy(claw.gameObject);
        }

        private void Update()
        {
            age += Time.deltaTime;
            // 2.1 seconds is a hard timeout that ends the grab even if no release RPC arrives.
            if (victim == null || !ZenUtil.IsActive(victim) || age > 2.1f)
            {
                Destroy(gameObject);
                return;
            }
            Vector2 v = victim.transform.position;
            if (ZenUtil.IsMine(victim))
            {
                // The pull speed is proportional to the remaining distance, so the victim slows as
                // it nears the target. It is recomputed every frame from the latest target that
                // RPCA_Pull sent.
                Vector2 vel = (target - v) * ClawMachine.PullStrength;
                if (vel.magnitude > ClawMachine.MaxPull) vel = vel.normalized * ClawMachine.MaxPull;
                ZenUtil.SetVelocity(victim, vel);
            }
            if (claw == null) return;
            float r = ZenUtil.HitRadius(victim);
            Vector3 cp = new Vector3(v.x, v.y + r * 0.9f, 0f);
            claw.transform.position = cp;
            claw.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Sin(age * 9f) * 6f);
            Vector2 min, max;
            // The cable runs 2 units past the top of the screen, or 30 units above the claw when
            // screen bounds are unavailable.
            float top = ZenUtil.ScreenBounds(out min, out max) ? max.y + 2f : cp.y + 30f;
            // The cable's lower end sits half a hit radius above the claw's centre.
            cable.SetPosition(0, cp + Vector3.up * r * 0.5f);
            cable.SetPosition(1, new Vector3(cp.x, top, 0f));
        }
    }
}
