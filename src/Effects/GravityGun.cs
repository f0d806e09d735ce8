/*
 * Lets the owner grab an enemy player or a networked physics body near the aim point, hold it in
 * front of them, and fling it along the aim. Owner-side activation picks a target and broadcasts a
 * grab RPC. Every client records the hold in a static dictionary keyed by holder ID, which the
 * target, launch and drop RPCs then update or clear. While holding, the owner streams a hold point
 * about every 0.05 s, and FixedUpdate pulls the held thing toward it on the client that owns it.
 * Update ends the hold on timeout, invalidity or a victim's block.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.GameModes;
using UnboundLib.Networking;
using EvtaLix.Core;
using Random = UnityEngine.Random;

namespace EvtaLix.Effects
{
    /// <summary>Telekinetic beam: grab physics objects or enemy players within range;
    /// hold them in front of you; launch on command.</summary>
    public class GravityGun : KeyAbility
    {
        /// <summary>
        /// Also reused as the proportional gain in FixedUpdate, so the pull speed is the gap times
        /// 14.
        /// </summary>
        public const float GrabRange = 14f;
        public const float HoldDistance = 2.6f;
        public const float LaunchSpeed = 65f;
        public const float PlayerLaunchSpeed = 60f;
        /// <summary>
        /// Seconds counted from Hold.since; Update breaks the hold once this is exceeded.
        /// </summary>
        public const float MaxHold = 4f;
        public const float CooldownSeconds = 1.5f;

        internal static readonly Color Beam = new(0.95f, 0.55f, 0.15f);

        /// <summary>
        /// Owner-side countdown that limits RPCA_Target to one send per 0.05 s.
        /// </summary>
        private float sendTimer;
        private LineRenderer beam;

        protected override KeyCode Key => Plugin.GravityGunKey.Value;
        protected override float BaseCooldown => CooldownSeconds;
        protected override Color PipColor => Beam;

        /// <summary>
        /// Static, so it is shared by every GravityGun on this client and keyed by the holder's
        /// playerID. Each holder has at most one hold, and ReleaseOthers keeps each object or
        /// victim in at most one hold.
        /// </summary>
        private static readonly Dictionary<int, Hold> holds = new();

        /// <summary>
        /// The grab RPCs fill either rb/view/gravity for an object or victim for a player, never
        /// both.
        /// </summary>
        private class Hold
        {
            public PhotonView view;             // held object
            public Rigidbody2D rb;
            public float gravity;
            public Player victim;               // held player
            public Vector2 target;              // aim point from the holder
            /// <summary>
            /// Refreshed by each RPCA_Target; FixedUpdate drops the hold after 0.6 s without one.
            /// </summary>
            public float lastSeen;
            public float since;

            /// <summary>
            /// An object hold stays valid while its rigidbody exists; a player hold also needs the
            /// victim to be active.
            /// </summary>
            public bool Valid => (rb != null) || (victim != null && victim.IsActive());
            /// <summary>
            /// Falls back to the last target point when neither an object nor a victim remains.
            /// </summary>
            public Vector2 Pos => rb != null ? rb.position : (victim != null ? (Vector2)victim.transform.position : target);
        }

        private bool Holding => player != null && holds.TryGetValue(player.playerID, out var h) && h != null && h.Valid;

        /// <summary>
        /// While something is held, the key press launches it, so the cooldown must not block that
        /// press.
        /// </summary>
        protected override bool IgnoresCooldown() => Holding;

        /// <summary>
        /// Returns true only on the launch branch; grab attempts return false whether or not a
        /// target is found.
        /// </summary>
        protected override bool OnActivateOwner()
        {
            if (Holding)
            {
                Launch();
                return true;
            }

            var aim = player.AimPoint();
            var from = (Vector2)player.transform.position;
            // The aim is clamped to the range circle: an aim point 20 units away is pulled in to
            // 14 units along the same line.
            if (Vector2.Distance(aim, from) > GrabRange)
                aim = from + (aim - from).normalized * GrabRange;

            // Enemy players first
            Player victimCandidate = null;
            var best = float.MaxValue;
            // Enemies are checked before objects, so an object under an enemy is never picked. A
            // candidate must lie within its hit radius plus 1.2 of the aim point, and the nearest
            // one wins.
            foreach (var e in ZenUtil.Enemies(player, aim, 3f))
            {
                if (e.Immune()) continue;
                var d = Vector2.Distance(aim, e.transform.position);
                if (d <= e.HitRadius() + 1.2f && d < best) { best = d; victimCandidate = e; }
            }
            if (victimCandidate != null)
            {
                NetworkingManager.RPC(typeof(GravityGun), nameof(RPCA_GrabPlayer), player.playerID,
                    victimCandidate.playerID);
                return false;
            }

            var view = FindObject(aim);
            if (view == null) return false;
            NetworkingManager.RPC(typeof(GravityGun), nameof(RPCA_Grab), player.playerID, view.ViewID);
            return false;
        }

        /// <summary>
        /// Returns the PhotonView of the nearest non-trigger collider within 1.6 of the point whose
        /// rigidbody sits under a NetworkPhysicsObject, skipping anything belonging to a player.
        /// Distance is measured from the rigidbody position, not the collider.
        /// </summary>
        private PhotonView FindObject(Vector2 at)
        {
            PhotonView best = null;
            var bestD = float.MaxValue;
            foreach (var col in Physics2D.OverlapCircleAll(at, 1.6f))
            {
                if (col == null || col.isTrigger) continue;
                var rb = col.attachedRigidbody;
                if (rb == null) continue;
                if (col.GetComponentInParent<Player>() != null) continue;
                if (rb.GetComponentInParent<NetworkPhysicsObject>() == null) continue;
                var pv = rb.GetComponentInParent<PhotonView>();
                if (pv == null) continue;
                var d = Vector2.Distance(rb.position, at);
                if (d < bestD) { bestD = d; best = pv; }
            }
            return best;
        }

        private void Launch()
        {
            if (!holds.TryGetValue(player.playerID, out var h) || h == null || !h.Valid) return;
            var dir = player.AimPoint() - h.Pos;
            // When the aim point is within 0.1 of the held thing, the aim direction is used so
            // normalizing does not yield a zero vector.
            if (dir.sqrMagnitude < 0.01f) dir = player.AimDirection();
            dir.Normalize();
            NetworkingManager.RPC(typeof(GravityGun), nameof(RPCA_Launch), player.playerID, dir.x, dir.y);
        }

        // ---------- networking ----------

        private static void ReleaseOthers(PhotonView view, Player victim)
        {
            // A view/victim can only be held by one gun at a time.
            foreach (var kv in holds.ToList())
            {
                // Iterates a snapshot because Drop removes entries from holds.
                if (kv.Value == null) continue;
                if ((view != null && kv.Value.view == view) || (victim != null && kv.Value.victim == victim))
                    Drop(kv.Key);
            }
        }

        /// <summary>
        /// Runs on every client; the rigidbody is taken from the view's own object or else its
        /// children.
        /// </summary>
        [UnboundRPC]
        private static void RPCA_Grab(int ownerId, int viewId)
        {
            var owner = ZenUtil.GetPlayer(ownerId);
            var view = PhotonNetwork.GetPhotonView(viewId);
            if (owner == null || view == null) return;
            var rb = view.GetComponent<Rigidbody2D>() ?? view.GetComponentInChildren<Rigidbody2D>();
            if (rb == null) return;

            // Releasing other holders first restores the body's gravity, so the gravityScale saved
            // below is the real one and not the 0 set by an earlier grab.
            ReleaseOthers(view, null);
            Drop(ownerId);
            holds[ownerId] = new Hold
            {
                view = view, rb = rb,
                target = rb.position,
                gravity = rb.gravityScale,
                lastSeen = Time.time,
                since = Time.time,
            };
            // Zero gravity lets the body float at the hold point; Drop puts the saved value back.
            rb.gravityScale = 0f;
            ZenUtil.NoShoot.Add(ownerId);
            ZenFx.Burst(rb.position, Beam, 0.3f, 2.4f, 0.25f);
            ZenAudio.Play("Sfx_Zap.wav", 0.35f, 0.7f);
        }

        [UnboundRPC]
        private static void RPCA_GrabPlayer(int ownerId, int victimId)
        {
            var owner = ZenUtil.GetPlayer(ownerId);
            var victim = ZenUtil.GetPlayer(victimId);
            if (owner == null || victim == null || !victim.IsActive()) return;
            // A victim who is blocking when the RPC arrives cannot be grabbed.
            if (victim.Blocks()) return;
            ReleaseOthers(null, victim);
            Drop(ownerId);
            holds[ownerId] = new Hold
            {
                victim = victim,
                target = victim.transform.position,
                lastSeen = Time.time,
                since = Time.time,
            };
            ZenUtil.NoShoot.Add(ownerId);
            ZenUtil.NoShoot.Add(victimId);
            ZenFx.Burst(victim.transform.position, Beam, 0.3f, 2.4f, 0.25f);
            ZenAudio.Play("Sfx_Zap.wav", 0.35f, 0.7f);
        }

        /// <summary>
        /// Applies the owner's streamed hold point on every client and marks the hold as still
        /// alive.
        /// </summary>
        [UnboundRPC]
        private static void RPCA_Target(int ownerId, float x, float y)
        {
            if (holds.TryGetValue(ownerId, out var h) && h != null)
            {
                h.target = new Vector2(x, y);
                h.lastSeen = Time.time;
            }
        }

        /// <summary>
        /// Every client drops the hold, but only the client owning the body's view sets its
        /// velocity. A held player is launched through ZenLaunch on all clients.
        /// </summary>
        [UnboundRPC]
        private static void RPCA_Launch(int ownerId, float dx, float dy)
        {
            if (!holds.TryGetValue(ownerId, out var h) || h == null || !h.Valid)
            {
                Drop(ownerId);
                return;
            }
            var dir = new Vector2(dx, dy);
            var pos = h.Pos;
            // Dropping before applying velocity restores gravity first; h and pos stay usable
            // because they are local copies of the removed entry.
            Drop(ownerId);

            if (h.rb != null && h.view != null && h.view.IsMine)
            {
                h.rb.velocity = dir * LaunchSpeed;
                h.rb.angularVelocity = Random.Range(-400f, 400f);
            }
            if (h.victim != null)
                ZenLaunch.Launch(h.victim, dir, PlayerLaunchSpeed, 0.35f);
            ZenFx.Burst(pos, Beam, 0.4f, 3f, 0.25f);
            ZenAudio.Play("Sfx_Whip.wav", 0.4f, 0.6f);
        }

        [UnboundRPC]
        private static void RPCA_Drop(int ownerId) => Drop(ownerId);

        /// <summary>
        /// Restores gravity and shooting for the held thing. With no hold recorded it still removes
        /// the owner from NoShoot.
        /// </summary>
        private static void Drop(int ownerId)
        {
            if (holds.TryGetValue(ownerId, out var h) && h != null)
            {
                if (h.rb != null)
                    h.rb.gravityScale = h.gravity;
                if (h.victim != null)
                    ZenUtil.NoShoot.Remove(h.victim.playerID);
            }
            holds.Remove(ownerId);
            ZenUtil.NoShoot.Remove(ownerId);
        }

        protected override void ResetSpawns()
        {
            if (player != null && holds.ContainsKey(player.playerID)) Drop(player.playerID);
            if (beam != null) beam.enabled = false;
        }

        // ---------- per-frame ----------

        private int clickFrame = -1;

        protected override void Update()
        {
            base.Update();
            if (player == null) return;

            var mine = player.IsMine();
            holds.TryGetValue(player.playerID, out var hold);

            // Break conditions
            if (hold != null)
            {
                // Only the owner broadcasts the drop and starts the cooldown, so timeouts resolve
                // through that RPC. Other clients drop locally only when the hold has become
                // invalid.
                var broken = !hold.Valid || !player.IsActive() || Time.time - hold.since > MaxHold;
                if (broken)
                {
                    if (mine)
                    {
                        NetworkingManager.RPC(typeof(GravityGun), nameof(RPCA_Drop), player.playerID);
                        cooldownLeft = Cooldown;
                    }
                    else if (!hold.Valid) Drop(player.playerID);
                    hold = null;
                }
            }
            // The victim's own client detects its block and broadcasts the drop on the holder's
            // behalf.
            if (hold != null && hold.victim != null && hold.victim.IsMine() && hold.victim.data.block != null
                && hold.victim.data.block.IsBlocking())
            {
                // Victim blocked: release cleanly
                NetworkingManager.RPC(typeof(GravityGun), nameof(RPCA_Drop), player.playerID);
                hold = null;
            }

            if (mine && hold != null)
            {
                // Click launches
                if (Input.GetMouseButtonDown(0) && player.UsesMouse() && Time.frameCount != clickFrame)
                {
                    // Records the frame so a second click check in the same frame cannot launch
                    // twice.
                    clickFrame = Time.frameCount;
                    Launch();
                    cooldownLeft = Cooldown;
                }
                else
                {
                    sendTimer -= Time.deltaTime;
                    if (sendTimer <= 0f)
                    {
                        sendTimer = 0.05f;
                        var self = (Vector2)player.transform.position;
                        var dir = player.AimPoint() - self;
                        if (dir.sqrMagnitude < 0.01f) dir = player.AimDirection();
                        // Keeps the held thing clear of the holder's body. An object sits at 2.6 +
                        // 0.5 = 3.1 units along the aim at scale 1; a victim with hit radius 1
                        // sits at 2.6 + 1.6 = 4.2 units.
                        var r = hold.victim != null ? hold.victim.HitRadius() + 0.6f : 0.5f;
                        var target = self + dir.normalized * (HoldDistance + r * Mathf.Abs(player.transform.localScale.x));
                        NetworkingManager.RPC(typeof(GravityGun), nameof(RPCA_Target), player.playerID,
                            target.x, target.y);
                    }
                }
            }

            DrawBeam(hold);
        }

        /// <summary>
        /// Runs for each holder's instance on every client, but only the client owning the body's
        /// view, or the victim's own client, moves anything.
        /// </summary>
        private void FixedUpdate()
        {
            // Pull held players/objects toward the target point
            if (player == null) return;
            if (!holds.TryGetValue(player.playerID, out var h) || h == null || !h.Valid) return;
            if (Time.time - h.lastSeen > 0.6f)
            {
                Drop(player.playerID);
                return;
            }
            if (h.rb != null)
            {
                if (h.view == null || !h.view.IsMine) return;
                // Proportional pull: a 2-unit gap gives 28 units/s. The 45 cap applies once the
                // gap exceeds about 3.2 units.
                var v = (h.target - h.rb.position) * GrabRange;
                h.rb.velocity = Vector2.ClampMagnitude(v, 45f);
                // Bleeds off 15% of the spin each physics step so the held body settles.
                h.rb.angularVelocity *= 0.85f;
            }
            else if (h.victim != null && h.victim.IsMine())
            {
                var velocity = h.target - (Vector2)h.victim.transform.position;
                h.victim.Shove(Vector2.ClampMagnitude(velocity * GrabRange, 45f));
            }
        }

        /// <summary>
        /// Lazily creates the line and redraws it each frame as 12 points from holder to held
        /// thing, or hides it when there is no valid hold.
        /// </summary>
        private void DrawBeam(Hold h)
        {
            if (h == null || !h.Valid || player == null)
            {
                if (beam != null) beam.enabled = false;
                return;
            }
            if (beam == null)
            {
                beam = EffectKit.Line(ZenSprites.Root, "Zen_GravityBeam", 0.12f, Beam.linear, 9, 2);
                beam.positionCount = 12;
            }
            beam.enabled = true;

            var from = (Vector2)player.transform.position;
            var to = h.Pos;
            var span = to - from;
            // Unit vector perpendicular to the beam, used to offset the wave sideways; Vector2.up
            // stands in when both ends coincide.
            var side = span.sqrMagnitude > 0.001f ? new Vector2(-span.normalized.y, span.normalized.x) : Vector2.up;
            for (var i = 0; i < 12; i++)
            {
                var t = i / 11f;
                // One and a half sine cycles scroll along the beam. The sin(pi*t) envelope pins
                // both ends to zero, so the offset peaks mid-beam at up to 0.12.
                var wave = Mathf.Sin(t * Mathf.PI * 3f + Time.time * 18f) * 0.12f * Mathf.Sin(t * Mathf.PI);
                beam.SetPosition(i, Vector2.Lerp(from, to, t) + side * wave);
            }
            var width = 0.1f + Mathf.Sin(Time.time * 20f) * 0.03f;
            beam.startWidth = width;
            // The beam is twice as wide at the held end as at the holder.
            beam.endWidth = width * 2f;
            // Sparks puff near the held end on roughly a quarter of frames.
            if (Random.value < 0.25f)
                ZenFx.Puff(to + Random.insideUnitCircle * 0.6f, Beam, 1, 1.5f, 0.07f, 0.25f);
        }

        /// <summary>
        /// Releases any hold before teardown so the shared dictionary and NoShoot are not left with
        /// this holder's entry.
        /// </summary>
        protected override void OnDestroy()
        {
            if (player != null && holds.ContainsKey(player.playerID))
                Drop(player.playerID);
            base.OnDestroy();
            if (beam != null) Object.Destroy(beam.gameObject);
        }
    }
}
