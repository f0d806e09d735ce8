/*
 * Lets a player burrow through the ground below them, or up through the ground above them when up
 * is held, and come out on the far side. The owner's client probes the level with raycasts and
 * point and circle overlap tests to find the entry surface, the far edge of the solid ground and a
 * free spot to appear. It then sends those numbers by RPC so every client builds a MoleDig from
 * the same values. MoleDig plays the hole and dirt effects, holds the player still for DigTime and
 * then teleports them. It fades the holes out, and it keeps the player's ID in ZenUtil.NoShoot
 * until the teleport or its own destruction.
 */
using System.Collections.Generic;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    public class Mole : KeyAbility
    {
        internal static readonly Color Dirt = new Color(0.42f, 0.28f, 0.16f, 1f);
        internal static readonly Color DirtLight = new Color(0.62f, 0.45f, 0.28f, 1f);
        public const float CooldownSeconds = 3f;
        public const float DigTime = 0.24f;
        /// <summary>
        /// MaxDepth caps how far, in world units, the scan walks through solid ground looking for
        /// the far side. Thicker ground makes the ability fail.
        /// </summary>
        public const float MaxDepth = 40f;

        protected override KeyCode Key => Plugin.MoleKey.Value;
        protected override float BaseCooldown => CooldownSeconds;
        protected override Color PipColor => DirtLight;

        /// <summary>
        /// Returns true when the point is inside any non-trigger ground collider that is not part
        /// of a player. The depth scans use it to walk through terrain.
        /// </summary>
        private static bool Solid(Vector2 at)
        {
            foreach (var c in Physics2D.OverlapPointAll(at, ZenUtil.GroundMask))
            {
                if (c == null || c.isTrigger || c.GetComponentInParent<Player>() != null) continue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Applies the same filter as Solid to a circle of radius r, to test that a spawn spot has
        /// room for the player's body.
        /// </summary>
        private static bool Blocked(Vector2 at, float r)
        {
            foreach (var c in Physics2D.OverlapCircleAll(at, r, ZenUtil.GroundMask))
            {
                if (c == null || c.isTrigger || c.GetComponentInParent<Player>() != null) continue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false and sends nothing if there is no floor, no far side within MaxDepth, no
        /// free spot, or a spot too close to the lower screen edge.
        /// </summary>
        protected override bool OnActivateOwner()
        {
            var c = (Vector2)player.transform.position;
            // Scale is clamped at 0.7 and half approximates the body's half-height. For example,
            // at scale 1 half is 0.9 and the floor rays reach 3.1 units down.
            float s = Mathf.Max(0.7f, player.transform.localScale.x);
            float half = 0.9f * s;
            if (Input.GetKey(KeyCode.W) || (player.data.input != null && player.data.input.direction.y > 0.5f))
                return DigUp(c, s, half);

            RaycastHit2D floorHit = default(RaycastHit2D);
            // Rays are cast at the centre and 0.45·s to each side, so a floor just beside the
            // player's centre is still found.
            float[] fx = { 0f, -0.45f * s, 0.45f * s };
            foreach (var fxo in fx)
            {
                // Each ray contributes only its first non-trigger, non-player hit. That hit
                // replaces floorHit only when it is nearer, so floorHit ends as the closest of the
                // three.
                foreach (var h in Physics2D.RaycastAll(c + new Vector2(fxo, 0f), Vector2.down, half + 2.2f, ZenUtil.GroundMask))
                {
                    if (h.collider == null || h.collider.isTrigger || h.collider.GetComponentInParent<Player>() != null) continue;
                    if (floorHit.collider != null && h.distance >= floorHit.distance) break;
                    floorHit = h;
                    break;
                }
            }
            if (floorHit.collider == null) return false;
            // The dig column uses the hit point's x, which can be offset from the player's centre.
            float x = floorHit.point.x;
            float startTop = floorHit.point.y;

            float max = float.NaN;
            // This steps down in 0.1 increments from 0.05 below the surface, and the first free
            // point marks the underside. For a 1-unit slab with its top at y=0, max comes out near
            // -1.05.
            for (float dy = 0.05f; dy < MaxDepth; dy += 0.1f)
            {
                if (!Solid(new Vector2(x, startTop - dy))) { max = startTop - dy; break; }
            }
            if (float.IsNaN(max)) return false;

            Vector2 spot = Vector2.zero;
            bool found = false;
            // The first candidate sits 0.6·half+0.1 below the underside, and each try moves 0.2
            // further down, for up to 25 units. At half 0.9 the first try is 0.64 below, with a
            // clearance radius of 0.495.
            for (float up = 0f; up < 25f; up += 0.2f)
            {
                var spawn = new Vector2(x, max - half * 0.6f - 0.1f - up);
                if (!Blocked(spawn, half * 0.55f)) { spot = spawn; found = true; break; }
            }
            if (!found) return false;
            // The bound check applies only when ZenUtil.ScreenBounds succeeds.
            if (ZenUtil.ScreenBounds(out var lo, out var hi) && spot.y < lo.y + 0.5f) return false;

            // The geometry travels as plain floats, so every client replays the identical dig. The
            // final false marks a downward dig.
            NetworkingManager.RPC(typeof(Mole), nameof(RPCA_Dig), player.playerID, x, startTop, max, spot.x, spot.y, false);
            return true;
        }

        /// <summary>
        /// Mirrors the downward search. The rays reach half+6 upward, the scan climbs from the
        /// ceiling's underside to the first free point above it, and the spot is placed above that
        /// surface.
        /// </summary>
        private bool DigUp(Vector2 c, float s, float half)
        {
            RaycastHit2D ceil = default(RaycastHit2D);
            float[] fx = { 0f, -0.45f * s, 0.45f * s };
            foreach (var fxo in fx)
            {
                foreach (var h in Physics2D.RaycastAll(c + new Vector2(fxo, 0f), Vector2.up, half + 6f, ZenUtil.GroundMask))
                {
                    if (h.collider == null || h.collider.isTrigger || h.collider.GetComponentInParent<Player>() != null) continue;
                    if (ceil.collider != null && h.distance >= ceil.distance) break;
                    ceil = h;
                    break;
                }
            }
            if (ceil.collider == null) return false;
            float x = ceil.point.x;
            float startTop = ceil.point.y;
            float surface = float.NaN;
            for (float dy = 0.05f; dy < MaxDepth; dy += 0.1f)
            {
                if (!Solid(new Vector2(x, startTop + dy))) { surface = startTop + dy; break; }
            }
            if (float.IsNaN(surface)) return false;

            Vector2 spot = Vector2.zero;
            bool found = false;
            for (float up = 0f; up < 25f; up += 0.2f)
            {
                var spawn = new Vector2(x, surface + half * 0.6f + 0.1f + up);
                if (!Blocked(spawn, half * 0.55f)) { spot = spawn; found = true; break; }
            }
            if (!found) return false;
            if (ZenUtil.ScreenBounds(out _, out var hi) && spot.y > hi.y - 0.5f) return false;

            // For an upward dig, start is the ceiling's underside and exit is the free surface
            // above it.
            NetworkingManager.RPC(typeof(Mole), nameof(RPCA_Dig), player.playerID, x, startTop, surface, spot.x, spot.y, true);
            return true;
        }

        [UnboundRPC]
        private static void RPCA_Dig(int id, float x, float start, float exit, float dx, float dy, bool up)
        {
            Player p = ZenUtil.GetPlayer(id);
            if (p == null || !ZenUtil.IsActive(p)) return;
            var go = new GameObject("Zen_MoleDig");
            go.transform.SetParent(ZenSprites.Root, false);
            go.AddComponent<MoleDig>().Init(p, new Vector2(x, start), exit, new Vector2(dx, dy), up);
        }
    }

    /// <summary>
    /// Runs in three timed phases: entry dirt while the player is held still, then the teleport and
    /// exit hole at DigTime, then both holes fade until t passes 2.5 s.
    /// </summary>
    public class MoleDig : MonoBehaviour
    {
        private Player p;
        private Vector2 topHole;
        private Vector2 dest;
        private float exitY;
        private readonly List<SpriteRenderer> holes = new List<SpriteRenderer>();
        private float t;
        private bool moved;
        private bool up;
        /// <summary>
        /// InDir points out of the entry surface toward the side the player started on. CeilingY is
        /// the underside of the ground crossed in either direction.
        /// </summary>
        private Vector2 InDir => up ? Vector2.down : Vector2.up;
        private float CeilingY => up ? topHole.y : exitY;

        public void Init(Player owner, Vector2 hole, float exit, Vector2 to, bool digUp = false)
        {
            p = owner;
            topHole = hole;
            exitY = exit;
            dest = to;
            up = digUp;
            // The reset subscription and the NoShoot entry are both undone in OnDestroy.
            ZenCleanup.OnReset += Kill;
            ZenUtil.NoShoot.Add(p.playerID);
            // The entry hole is mirrored for an upward dig, because it sits on the underside of
            // the ground.
            holes.Add(Hole(topHole + InDir * 0.05f, up));
            Dirt(topHole, InDir, 18);
            ZenFx.Burst(topHole, new Color(Mole.DirtLight.r, Mole.DirtLight.g, Mole.DirtLight.b, 0.5f), 0.3f, 2.6f, 0.25f);
            ZenAudio.Play("Sfx_Flop.wav", 0.07f, 0.6f);
        }

        private static SpriteRenderer Hole(Vector2 at, bool under)
        {
            var h = ZenSprites.MakeSprite("Zen_MoleHole", ZenSprites.Load("Spr_MoleHole.png", 1.9f), at, Color.white, 6);
            if (under) h.transform.localScale = new Vector3(1f, -1f, 1f);
            return h;
        }

        /// <summary>
        /// Scatters n small puffs up to 0.7 either side in the two dirt colours, then one larger
        /// grey-brown puff 0.3 along up.
        /// </summary>
        private static void Dirt(Vector2 at, Vector2 up, int n)
        {
            for (int i = 0; i < n; i++)
                ZenFx.Puff(at + new Vector2(Random.Range(-0.7f, 0.7f), 0f),
                    Random.value < 0.5f ? Mole.Dirt : Mole.DirtLight, 1,
                    Random.Range(4f, 9f), Random.Range(0.09f, 0.2f), Random.Range(0.4f, 0.7f));
            ZenFx.Puff(at + up * 0.3f, new Color(0.55f, 0.48f, 0.4f, 0.5f), 6, 2f, 0.25f, 0.6f);
        }

        /// <summary>
        /// The this != null check skips destruction when the Unity object is already gone while the
        /// event still fires.
        /// </summary>
        private void Kill() { if (this != null) Destroy(gameObject); }

        private void OnDestroy()
        {
            ZenCleanup.OnReset -= Kill;
            // This also releases NoShoot when the dig ends before the teleport step, for example
            // on a reset.
            if (p != null) ZenUtil.NoShoot.Remove(p.playerID);
            foreach (var h in holes) if (h != null) Destroy(h.gameObject);
        }

        private void Update()
        {
            if (p == null) { Destroy(gameObject); return; }
            t += Time.deltaTime;
            if (!moved)
            {
                if (Random.value < 0.8f)
                    ZenFx.Puff(topHole + new Vector2(Random.Range(-0.5f, 0.5f), 0f) + InDir * 0.1f,
                        Random.value < 0.5f ? Mole.Dirt : Mole.DirtLight, 1, Random.Range(3f, 7f), 0.12f, 0.5f);
                // Velocity is zeroed only on the client that owns the player.
                if (ZenUtil.IsMine(p)) ZenUtil.SetVelocity(p, Vector2.zero);
                if (t >= Mole.DigTime)
                {
                    moved = true;
                    // An inactive player is not teleported, but the exit hole and effects still
                    // play.
                    if (ZenUtil.IsActive(p)) ZenUtil.Teleport(p, dest);
                    holes.Add(Hole(new Vector2(topHole.x, exitY - InDir.y * 0.05f), !up));
                    Dirt(new Vector2(topHole.x, exitY), -InDir, 22);
                    ZenFx.Burst(dest, new Color(Mole.DirtLight.r, Mole.DirtLight.g, Mole.DirtLight.b, 0.5f), 0.4f, 3f, 0.25f);
                    ZenAudio.Play("Sfx_Sprout.wav", 0.07f, 0.8f);
                    // The player gets a 6-unit push along the dig direction, away from the exit
                    // surface.
                    if (ZenUtil.IsMine(p)) ZenUtil.SetVelocity(p, up ? Vector2.up * 6f : Vector2.down * 6f);
                    ZenUtil.NoShoot.Remove(p.playerID);
                }
                return;
            }
            // For the first 1.2 s, dirt trickles from just below the underside of the ground.
            if (t < 1.2f && Random.value < 0.25f)
                ZenFx.Puff(new Vector2(topHole.x + Random.Range(-0.4f, 0.4f), CeilingY - 0.1f),
                    Mole.Dirt, 1, 1f, 0.08f, 0.6f);
            // Alpha stays 1 until t=1.9 and falls linearly to 0 at 2.5. For example, at t=2.2 it
            // is 0.5.
            float a = Mathf.Clamp01((2.5f - t) / 0.6f);
            foreach (var h in holes)
                if (h != null) h.color = new Color(1, 1, 1, a);
            if (t > 2.5f) Destroy(gameObject);
        }
    }
}
