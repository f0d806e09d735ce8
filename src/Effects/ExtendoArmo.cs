using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Photon.Pun;
using UnboundLib;
using UnityEngine;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Extendo Armo. The gun hangs on the end of a simulated rope that starts at the
    /// shoulder and is pulled towards the aim, with a little damping and gravity. Rope
    /// points are kept out of the ground and slide along it when they hit it.
    /// 
    /// The body's own limbs are hidden and two line renderers are drawn along the rope
    /// instead. The Holding.FixedUpdate patch puts the gun's rigidbody on the rope's end.
    /// </summary>
    public class ExtendoArmo : StackingEffect
    {
        public const float NormalLen = 1.1f;
        public const float MaxLen  = 5f;
        public const float StretchSpeed = 14f;   // world units per second
        private enum Mode { Normal, Stretching, Locked }
        private Mode mode = Mode.Normal;

        // end of the rope, where the gun sits
        private Vector2 gunPos;
        private bool    gunInit;

        // the aim point, own or last synced from the owner
        private Vector2 aimPoint;
        private bool    aimKnown;
        private float   syncTimer;

        private Player player;
        private Transform handPos;
        private bool hooked;
        private LineRenderer[] arms;
        private float t;
        private Gun gunHooked;

        private static readonly Dictionary<int, ExtendoArmo> byPlayer = new Dictionary<int, ExtendoArmo>();
        internal static ExtendoArmo For(Player p)
        {
            // An entry whose component was destroyed compares equal to null through Unity's
            // operator, so it is treated as absent.
            return p != null && byPlayer.TryGetValue(p.playerID, out ExtendoArmo a) && a != null ? a : null;
        }

        internal static Vector2 Origin(Player p)
        {
            if (For(p) != null)
            {
                Gun g = p.data.weaponHandler.gun;
                if (g != null && g.shootPosition != null) return g.shootPosition.position; // barrel tip where the rig is
            }
            return p.transform.position;
        }

        private void Start()
        {
            player = GetComponentInParent<Player>();
            if (player == null) { Destroy(gameObject); return; }
            // The dictionary holds one effect per player ID; a later instance replaces an earlier
            // one.
            byPlayer[player.playerID] = this;
            ZenCleanup.OnReset += DestroyArms;
            gunHooked = player.data.weaponHandler.gun;
            if (gunHooked != null) gunHooked.ShootPojectileAction += OnShot;
        }

        /// <summary>
        /// Moves a fired projectile so that its offset from the body is kept, but taken
        /// from the barrel tip instead.
        /// </summary>
        private void OnShot(GameObject bullet)
        {
            if (bullet == null || player == null) return;
            Vector2 g = Origin(player);
            Vector2 c = player.transform.position;
            Vector3 p = bullet.transform.position;
            Vector2 off = (Vector2)p - c;
            // if the spawn point is too far from the player, drop the offset and use the barrel tip alone
            if (off.magnitude > 1.5f) off = Vector2.zero;
            bullet.transform.position = new Vector3(g.x + off.x, g.y + off.y, p.z);
        }

        private void OnDestroy()
        {
            if (gunHooked != null) gunHooked.ShootPojectileAction -= OnShot;
            ZenCleanup.OnReset -= DestroyArms;
            // The entry is removed only if it still points at this instance, so a newer effect for
            // the same player stays registered.
            if (player != null && byPlayer.TryGetValue(player.playerID, out ExtendoArmo cur) && cur == this)
                byPlayer.Remove(player.playerID);
            // Limbs this effect hid are shown again, and gun sprites it switched on are hidden
            // again, returning the body to how it was found.
            foreach (Renderer r in hidden) if (r != null) r.enabled = true;
            foreach (SpriteRenderer r in weldedGun) if (r != null) r.enabled = false;
            weldedGun.Clear();
            hidden.Clear();
            DestroyArms();
        }

        private void DestroyArms()
        {
            if (arms != null) foreach (LineRenderer l in arms) if (l != null) Destroy(l.gameObject);
            arms = null;
        }

        /// <summary>Finds the body's HandPos once.</summary>
        private void Hook()
        {
            if (hooked) return;
            HandPos h = player.GetComponentInChildren<HandPos>(true);
            if (h == null) return;
            handPos = h.transform;
            hooked = true;
        }

        /// <summary>
        /// Which way to aim: from the body towards the HandPos, which tracks the aim,
        /// or the plain aim direction when that gives nothing usable.
        /// </summary>
        private Vector2 AimDir()
        {
            Hook();
            Vector2 from = player.transform.position;
            if (hooked && handPos != null)
            {
                Vector2 d = (Vector2)handPos.position - from;
                if (d.sqrMagnitude > 0.0001f) return d.normalized;
            }
            return ZenUtil.AimDirection(player);
        }

        /// <summary>
        /// Moves the arm length towards the wanted length. On the owner's side this also
        /// reads the aim and the key: with a mouse, pressing the key starts stretching, where
        /// the length follows the cursor's distance up to MaxLen; releasing it locks that
        /// length, and pressing again goes back to the normal length.
        /// Aim and wanted length are sent to the others when they change.
        /// </summary>
        private void Update()
        {
            if (player == null) return;
            // The frame time is capped at 0.05 s, so after a hitch the length moves at most 0.7
            // units in one frame.
            float dt = Mathf.Min(Time.deltaTime, 0.05f);
            // scales with the player so arms and whatnot are relative
            float scale = Mathf.Max(0.6f, Mathf.Abs(player.transform.localScale.x));
            // A negative value means not set yet; both lengths start at the normal length for this
            // scale.
            if (wantLen < 0) wantLen = NormalLen * scale;
            if (armLen < 0) armLen = wantLen;
            armLen = Mathf.MoveTowards(armLen, wantLen, StretchSpeed * dt);

            // Only the owner reads input and sends the aim; other clients use the values RPCA_Aim
            // sets and only move armLen.
            if (!ZenUtil.IsMine(player)) return;
            bool mouse = ZenUtil.UsesMouse(player);
            aimPoint = mouse ? ZenUtil.AimPoint(player)
                             : (Vector2)player.transform.position + ZenUtil.AimDirection(player) * armLen;
            aimKnown = true;
            KeyCode key = Plugin.FantasticKey.Value;
            if (!ZenUtil.IsActive(player))
            {
                mode = Mode.Normal;
                wantLen = NormalLen * scale;
            }
            else if (mouse)
            {
                // A press from Normal starts stretching; a press from Stretching or Locked returns
                // to Normal.
                if (Input.GetKeyDown(key)) mode = mode == Mode.Normal ? Mode.Stretching : Mode.Normal;

                if (mode == Mode.Stretching)
                {
                    // the length follows the cursor's distance from the body
                    float dist = Vector2.Distance(aimPoint, player.transform.position);
                    wantLen = Mathf.Clamp(dist, NormalLen * scale, MaxLen * scale);
                    // Releasing the key locks wantLen at the last stretched value, since Locked
                    // leaves wantLen unchanged.
                    if (!Input.GetKey(key)) mode = Mode.Locked;
                }
                else if (mode == Mode.Normal) wantLen = NormalLen * scale;
            }
            syncTimer -= dt;
            // A send goes out at most every 0.05 s, and only when the aim moved over 0.1 or the
            // length over 0.05.
            if (syncTimer <= 0f
                && (Vector2.Distance(aimPoint, sentAim) > 0.1f || Mathf.Abs(wantLen - sentLen) > 0.05f))
            {
                syncTimer = 0.05f; sentAim = aimPoint; sentLen = wantLen;
                NetworkingManager.RPC_Others(typeof(ExtendoArmo), nameof(RPCA_Aim), player.playerID, aimPoint.x, aimPoint.y, wantLen);
            }
        }

        /// <summary>
        /// Steps the rope: damped verlet movement with a little gravity, the end pulled
        /// towards the target in front of the shoulder, then the segment lengths enforced.
        /// While the effect is off the rope is laid out straight.
        /// </summary>
        private void FixedUpdate()
        {
            if (player == null) return;
            float scale = Mathf.Max(0.6f, Mathf.Abs(player.transform.localScale.x));
            float dt = Time.fixedDeltaTime;
            Vector2 shoulder = (Vector2)player.transform.position + Vector2.up * 0.05f * scale;
            float len = armLen > 0f ? armLen : NormalLen * scale;
            Vector2 toAim = aimKnown ? aimPoint - shoulder : AimDir();
            // When the aim point sits on the shoulder, its direction is unusable, so the HandPos
            // direction is used.
            Vector2 target = shoulder + (toAim.sqrMagnitude > 0.0001f ? toAim.normalized : AimDir()) * len;
            int last = RopePts - 1;
            // Until the first step, or while the effect is off, the rope is laid straight to 90%
            // of its length, so turning back on has no slack to snap out and no stale velocity.
            if (!gunInit || !ZenUtil.IsActive(player))
            {
                Vector2 end = shoulder + Vector2.ClampMagnitude(target - shoulder, len * 0.9f);
                for (int i = 0; i < RopePts; i++)
                    rope[i] = ropePrev[i] = lastFree[i] = Vector2.Lerp(shoulder, end, i / (float)last);
                gunPos = rope[last];
                gunInit = true;
                return;
            }
            float seg = len / last;
            for (int i = 1; i < RopePts; i++)
            {
                // The gun end is damped harder (0.9) than the rest of the rope (0.93), and below
                // it falls with less gravity (4 against 7), so the end follows the aim more
                // steadily.
                Vector2 vel = (rope[i] - ropePrev[i]) * (i == last ? 0.9f : 0.93f);
                ropePrev[i] = rope[i];
                MoveTo(i, rope[i] + vel + Vector2.down * (i == last ? 4f : 7f) * dt * dt);
            }
            // The end moves 30% of the way to the target each step, capped at 0.5 per step times
            // scale, so a far aim point doesn't jump it through walls.
            MoveTo(last, rope[last] + Vector2.ClampMagnitude((target - rope[last]) * 0.3f, 0.5f * scale));
            for (int iter = 0; iter < 8; iter++)
            {
                for (int i = last - 1; i >= 0; i--)
                {
                    Vector2 d = rope[i + 1] - rope[i];
                    float m = d.magnitude;
                    // Slack segments are left alone, so the rope only resists stretching and can
                    // bunch up; a near-zero length is skipped to avoid dividing by it.
                    if (m <= seg || m < 0.0001f) continue;
                    Vector2 fix = d * ((m - seg) / m);
                    // Point 0 is pinned to the shoulder, so the whole correction goes to point 1.
                    if (i == 0) MoveTo(1, rope[1] - fix);
                    else if (i + 1 == last) { MoveTo(i, rope[i] + fix * 0.85f); MoveTo(last, rope[last] - fix * 0.15f); }
                    else { MoveTo(i, rope[i] + fix * 0.5f); MoveTo(i + 1, rope[i + 1] - fix * 0.5f); }
                }
            }
            // After the solver, the shoulder is pinned and a forward pass pulls each point back
            // within one segment, so the rope is never longer than len. With len 1.1 and 23
            // segments, seg is about 0.048.
            rope[0] = shoulder;
            for (int i = 1; i < RopePts; i++)
            {
                Vector2 d = rope[i] - rope[i - 1];
                float m = d.magnitude;
                if (m > seg && m > 0.0001f) MoveTo(i, rope[i - 1] + d / m * seg);
            }
            gunPos = rope[last];
        }

        /// <summary>True if the point is inside ground that isn't a player or a holdable.</summary>
        private static bool Inside(Vector2 p)
        {
            foreach (Collider2D c in Physics2D.OverlapPointAll(p, ZenUtil.GroundMask))
                if (c != null && c.GetComponentInParent<Player>() == null && c.GetComponentInParent<Holdable>() == null) return true;
            return false;
        }

        /// <summary>Moves a rope point; if it still ends up inside ground, it goes back to its last free spot.</summary>
        private void MoveTo(int i, Vector2 to)
        {
            MoveRaw(i, to);
            // Reverting to the last free spot rather than pushing out keeps a point from getting
            // stuck inside ground the raycasts missed, such as when it started inside it.
            if (Inside(rope[i])) { rope[i] = lastFree[i]; return; }
            lastFree[i] = rope[i];
        }

        /// <summary>Moves a rope point, stopping just off any ground in the way and sliding along it.</summary>
        private void MoveRaw(int i, Vector2 to)
        {
            Vector2 from = rope[i];
            Vector2 step = to - from;
            float dist = step.magnitude;
            if (dist < 1e-05f) return;
            if (!Blocked(from, step / dist, dist, out RaycastHit2D hit)) { rope[i] = to; return; }
            // The stop is 0.1 off the surface along its normal, so the next OverlapPoint in Inside
            // doesn't count the point as in the ground.
            Vector2 at = hit.point + hit.normal * 0.1f;
            Vector2 rest = to - at;
            // Only the part of the remaining move along the surface is kept, which makes the point
            // slide; a second blocking surface stops it there.
            Vector2 slide = rest - hit.normal * Vector2.Dot(rest, hit.normal);
            float slideLen = slide.magnitude;
            if (slideLen > 0.0001f && Blocked(at, slide / slideLen, slideLen, out RaycastHit2D hit2))
                at = hit2.point + hit2.normal * 0.1f;
            else
                at += slide;
            rope[i] = at;
        }

        private static bool Blocked(Vector2 from, Vector2 dir, float len, out RaycastHit2D hit)
        {
            foreach (RaycastHit2D h in Physics2D.RaycastAll(from, dir, len, ZenUtil.GroundMask))
            {
                if (h.collider == null || h.collider.GetComponentInParent<Player>() != null
                    || h.collider.GetComponentInParent<Holdable>() != null || h.distance < 0.0001f) continue;
                hit = h;
                return true;
            }
            hit = default(RaycastHit2D);
            return false;
        }

        [UnboundRPC]
        private static void RPCA_Aim(int id, float x, float y, float len)
        {
            ExtendoArmo a = For(ZenUtil.GetPlayer(id));
            if (a != null) { a.aimPoint = new Vector2(x, y); a.aimKnown = true; a.wantLen = len; }
        }

        /// <summary>
        /// Where the gun should be (the rope's end) and which way it should face.
        /// Used by the Holding.FixedUpdate patch and by Tick.
        /// </summary>
        internal bool GunTarget(out Vector3 pos, out Vector3 forward)
        {
            pos = forward = Vector3.zero;
            if (!gunInit) return false;
            Hook();
            pos = new Vector3(gunPos.x, gunPos.y, player.transform.position.z);
            // point at the aim point; too close to it, use the hand's facing or the aim direction
            Vector2 f = aimKnown ? aimPoint - gunPos : Vector2.zero;
            // Within 0.5 of the aim point, the direction to it would swing wildly, so a steadier
            // facing is used.
            if (f.sqrMagnitude < 0.25f)
                f = hooked && handPos != null ? (Vector2)handPos.forward : ZenUtil.AimDirection(player);
            forward = (Vector3)f.normalized;
            return true;
        }

        // armLen creeps towards wantLen at StretchSpeed/s, so the stretch and retract both run out over time;
        // wantLen is what moves it.
        private float armLen = -1f;
        private float wantLen = -1f;
        /// <summary>
        /// Far-off and negative starting values make the first Update always differ and send.
        /// </summary>
        private Vector2  sentAim = new Vector2(9999f, 9999f);
        private float    sentLen = -1f;

        private void LateUpdate()
        {
            if (player == null) return;
            // Errors are caught so a failure doesn't break every frame, and only the first one is
            // logged.
            try { Tick(); }
            catch (Exception err)
            {
                if (!errLogged) { errLogged = true; Debug.LogError($"[{Plugin.ModInitials}] Extendo Armo error: {err}"); }
            }
        }

        private bool errLogged;

        private void Tick()
        {
            Gun gun = player.data.weaponHandler.gun;

            // keep the shot handler on whichever gun is held now
            if (gun != gunHooked)
            {
                if (gunHooked != null) gunHooked.ShootPojectileAction -= OnShot;
                gunHooked = gun;
                if (gun != null) gun.ShootPojectileAction += OnShot;
            }

            // put the gun and its rigidbody on the rope's end, facing the aim
            if (gun != null && GunTarget(out Vector3 gunTo, out Vector3 gunFwd))
            {
                Holding held = player.GetComponent<Holding>();
                if (held != null && held.holdable != null && held.holdable.rig != null)
                    held.holdable.rig.position = gunTo;
                gun.transform.position = new Vector3(gunTo.x, gunTo.y, gun.transform.position.z);
                gun.transform.rotation = Quaternion.LookRotation(Vector3.forward, gunFwd);
                // show the gun's Handle and Barrel sprites in the player's colour, in front.
                // Handle and Barrel only, anything else on the gun gets left alone.
                if (gunColor.a <= 0) gunColor = Limbs.PlayerColor(player, new Color(0.9f, 0.75f, 0.3f, 1f));
                foreach (SpriteRenderer w in gun.GetComponentsInChildren<SpriteRenderer>(true))
                {
                    if (w == null || !w.gameObject.activeInHierarchy) continue;
                    string name = w.gameObject.name;
                    if (name != "Handle" && name != "Barrel") continue;
                    if (!w.enabled)
                    {
                        w.enabled = true;
                        weldedGun.Add(w);
                    }
                    w.color = gunColor;
                    w.sortingLayerName = "MostFront";
                    w.sortingOrder = 6;
                }
            }

            // hide the body's own limbs; the rope arms replace them
            foreach (Renderer r in Limbs.Collect(player, true))
            {
                if (r == null || !r.enabled) continue;
                r.enabled = false;
                hidden.Add(r);
            }

            // The arms are destroyed when the effect is off or the player is dead, and rebuilt on
            // the next active frame.
            if (!ZenUtil.IsActive(player) || player.data.dead) { DestroyArms(); return; }
            // FixedUpdate simulates the rope; here it's just drawn.
            if (player.data.weaponHandler.gun == null) return;
            if (arms == null)
            {
                Color ac = Limbs.PlayerColor(player, new Color(0.5f, 0.5f, 0.55f, 1f)).linear;
                arms = new LineRenderer[2];
                for (int i = 0; i < 2; i++)
                {
                    arms[i] = EffectKit.Line(ZenSprites.Root, "Zen_ExtendoArm", 0.18f, ac, 5, 6);
                    arms[i].positionCount = 6;
                    arms[i].sharedMaterial = Limbs.SpriteMaterial();
                }
            }

            t += Time.deltaTime;
            float scale = Mathf.Max(0.6f, Mathf.Abs(player.transform.localScale.x));

            for (int side = 0; side < 2; side++)
            {
                // The renderers are created with 6 points and resized to RopePts here.
                if (arms[side].positionCount != RopePts) arms[side].positionCount = RopePts;
                // step sideways from each shoulder so the two ropes don't overlap
                Vector2 off = new Vector2((side == 0 ? -0.3f : 0.3f) * scale, 0f);
                for (int p = 0; p < RopePts; p++)
                {
                    float f = p / (float)(RopePts - 1);
                    // perpendicular to the rope itself, so it bows whichever way the rope points
                    Vector2 a = rope[Mathf.Max(0, p - 1)];
                    Vector2 b = rope[Mathf.Min(RopePts - 1, p + 1)];
                    Vector2 d = b - a;
                    Vector2 n = d.sqrMagnitude > 0.0001f ? new Vector2(-d.y, d.x).normalized : Vector2.up;
                    // spread apart at the shoulder and bow apart towards the gun
                    Vector2 op = rope[p] + off * (1 - f) * (1 - f) + n * (side == 0 ? 0.05f : -0.05f) * scale * f;
                    arms[side].SetPosition(p, op);
                }
                arms[side].startWidth = 0.20f * scale;
                arms[side].endWidth = 0.14f * scale;
            }
        }

        // the body's renderers hidden by this effect, switched back on when it's destroyed
        private readonly List<Renderer> hidden = new List<Renderer>();

        // the player's colour for the gun sprites; alpha 0 means it hasn't been fetched yet
        private Color gunColor = new Color(0, 0, 0, 0);
        // gun sprites this effect switched on, switched off again when it's destroyed
        private readonly List<SpriteRenderer> weldedGun = new List<SpriteRenderer>();

        // 24 rope points across the full length.
        private const int RopePts = 24;
        private readonly Vector2[] rope = new Vector2[RopePts];
        private readonly Vector2[] ropePrev = new Vector2[RopePts];
        private readonly Vector2[] lastFree = new Vector2[RopePts];
    }

    /// <summary>
    /// While Extendo Armo has a target, Holding.FixedUpdate is skipped: the gun's rigidbody
    /// is put on the rope's end, moves with the player and faces the aim.
    /// </summary>
    [HarmonyPatch(typeof(Holding), "FixedUpdate")]
    internal static class ExtendoHoldingPatch
    {
        private static bool Prefix(Holding __instance)
        {
            // Without a holdable rigidbody the original FixedUpdate runs.
            if (__instance == null || __instance.holdable == null || __instance.holdable.rig == null) return true;
            Player p = __instance.GetComponent<Player>();
            ExtendoArmo a = ExtendoArmo.For(p);
            // Returning false skips Holding.FixedUpdate only while the effect has a target, which
            // it doesn't before the rope's first step.
            if (a == null || !a.GunTarget(out Vector3 gunTo, out Vector3 gunFwd)) return true;
            Rigidbody2D rig = __instance.holdable.rig;
            rig.position = gunTo;
            // The rigidbody moves with the player, so physics doesn't drag it off the rope's end
            // between steps.
            rig.velocity = ZenUtil.GetVelocity(p);
            rig.transform.rotation = Quaternion.LookRotation(Vector3.forward, gunFwd);
            return false;
        }
    }
}
