using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using InControl;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.GameModes;
using UnboundLib.Networking;
using UnityEngine;
using ModdingUtils.Extensions;
using ModdingUtils.MonoBehaviours;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // =========================================================================================
    //                  TURTLE SHELL — Stalwart      (full barrel-style block)
    // =========================================================================================
    public class TurtleShell : BlockAbility
    {
        public const float CooldownSeconds = 8f;
        public const float MaxTime = 5f;
        public const float HoldToActivate = 0.5f;
        public const float Thorns = 0.33f;

        internal static readonly Color Green = new Color(0.35f, 0.75f, 0.3f, 1f);

        protected override float BaseCooldown => CooldownSeconds;

        private float held;
        internal bool inShell;             // set by Enter/Exit — read by the patches below
        private float shellTime;
        private bool exitSent;
        private SpriteRenderer shell;

        /// <summary>
        /// Two or more stacks give 5 × 1.5 = 7.5 s. Further stacks add nothing.
        /// </summary>
        private float MaxShell => MaxTime * (Stacks >= 2 ? 1.5f : 1f);

        protected override Color PipColor => Green;

        internal static bool IsShelled(Player p)
        {
            if (p == null) return false;
            var all = p.GetComponentsInChildren<TurtleShell>();
            // Only the first TurtleShell found counts. Extra copies under the same player are
            // never checked, and this matches the RPC, which also acts on all[0].
            return all.Length > 0 && all[0].inShell;
        }

        protected override bool OnBlockOwner() => false;   // manual activation — see Update

        [UnboundRPC]
        private static void RPCA_Shell(int playerId, bool enter)
        {
            Player p = ZenUtil.GetPlayer(playerId);
            // This runs on every client, so each copy of the player enters or leaves the shell
            // together. The sender's local state changes only when the RPC comes back.
            var all = p != null ? p.GetComponentsInChildren<TurtleShell>() : null;
            if (all == null || all.Length == 0) return;
            if (enter) all[0].Enter(); else all[0].Exit();
        }

        private void Enter()
        {
            inShell = true;
            shellTime = 0f;
            exitSent = false;
            // the shell sits over the body and follows it every frame in Update
            if (shell == null)
                shell = ZenSprites.MakeSprite("Zen_TurtleShell", ZenSprites.Load("Spr_Shell.png", 3.6f), player.transform.position, Color.white, 16);
            ZenFx.Puff(player.transform.position, Green, 8, 5f, 0.2f, 0.4f);
        }

        private void Exit()
        {
            // Guards against a second exit RPC, for example one arriving after ResetSpawns has
            // already cleared the shell, so the cooldown and the puff don't fire twice.
            if (!inShell) return;
            inShell = false;
            // The cooldown is set only on the owning client, because Update only reads Ready and
            // starts the hold there.
            if (ZenUtil.IsMine(player)) cooldownLeft = Cooldown;   // the shell's gone, the cooldown starts
            if (shell != null) UnityEngine.Object.Destroy(shell.gameObject);
            if (player != null) ZenFx.Puff(player.transform.position, Green, 6, 4f, 0.2f, 0.3f);
        }

        protected override void Update()
        {
            base.Update();
            if (player == null) return;

            if (!inShell)
            {
                // hold Block for half a second to shell up, so a normal
                // block tap still blocks and nothing shells by accident in a fight
                bool holding = ZenUtil.IsMine(player) && ZenUtil.IsActive(player)
                               && player.data.playerActions != null && player.data.playerActions.Block.IsPressed;
                // Any frame without the button resets the count, so the half second must be held
                // unbroken.
                held = holding ? held + Time.deltaTime : 0f;
                // Held time keeps adding up while on cooldown. The shell comes up on the first
                // frame Ready turns true if Block is still held.
                if (held >= HoldToActivate && Ready)
                {
                    // Reset here so no second enter RPC is sent while the first is still on its
                    // way back.
                    held = 0f;
                    NetworkingManager.RPC(typeof(TurtleShell), nameof(RPCA_Shell), player.playerID, true);
                }
                return;
            }

            // ----- sheltering: nail the body down, follow it, and wait for the button to come up -----
            shellTime += Time.deltaTime;

            Traverse vel = Traverse.Create(player.data.playerVel).Field("velocity");
            Vector2 v = vel.GetValue<Vector2>();
            // X is zeroed and Y is capped at zero each frame. A jump or knock-up shows for at most
            // one frame, while falling still works.
            vel.SetValue(new Vector2(0f, Mathf.Min(v.y, 0f)));       // keep falling, never jump or climb

            if (shell != null)
            {
                // The 0.6 floor keeps the shell visible on very small players. At scale 1.2 it
                // sits 0.588 above the body.
                float s = Mathf.Max(0.6f, player.transform.localScale.x);
                shell.transform.position = player.transform.position + Vector3.up * 0.49f * s;
                shell.transform.localScale = new Vector3(s, s * (1f + Mathf.Sin(shellTime * 6f) * 0.03f), 1f);
                shell.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Sin(shellTime * 3f) * 4f);   // a soft wobble
            }

            // Only the owner decides when to leave. exitSent stops the exit RPC being sent every
            // frame until it comes back.
            if (!ZenUtil.IsMine(player) || exitSent) return;
            bool holding2 = player.data.playerActions != null && player.data.playerActions.Block.IsPressed;
            // Any of these ends the shell: letting go, hitting the limit (5 s, or 7.5 s at two or
            // more stacks), or the player going inactive.
            if (!holding2 || shellTime >= MaxShell || !ZenUtil.IsActive(player))
            {
                exitSent = true;
                NetworkingManager.RPC(typeof(TurtleShell), nameof(RPCA_Shell), player.playerID, false);
            }
        }

        /// <summary>
        /// inShell is cleared directly with no RPC. This skips the cooldown that Exit would set.
        /// </summary>
        protected override void ResetSpawns()   // a new point = a new body, drop any shell
        {
            inShell = false;
            if (shell != null) UnityEngine.Object.Destroy(shell.gameObject);
        }
    }

    /// <summary>While shelled no damage lands; an enemy's hit is sent back to them at 33%.</summary>
    [HarmonyPatch(typeof(HealthHandler), "DoDamage", new Type[]
    {
        typeof(Vector2), typeof(Vector2), typeof(Color), typeof(GameObject), typeof(Player), typeof(bool), typeof(bool), typeof(bool)
    })]
    internal static class TurtleShellDamagePatch
    {
        // ThreadStatic so the guard stays per thread; it is set only around the nested DoDamage
        // call in the prefix below.
        [ThreadStatic] private static bool reflecting;

        // While the owner is shelled, no damage lands on them and hits from active enemies bounce
        // back at 33%; a seated Creamy takes no damage at all.
        private static bool Prefix(HealthHandler __instance, Vector2 damage, Player damagingPlayer)
        {
            Player victim = __instance.GetComponent<Player>();
            if (victim != null && Creamy.Seated.Contains(victim.playerID))    // a seated Creamy can't be chipped away
                return false;

            if (!TurtleShell.IsShelled(victim)) return true;

            // an enemy's hit is reflected back at them; the flag keeps the reflected hit from bouncing again
            if (!reflecting && damagingPlayer != null && damagingPlayer != victim
                && damagingPlayer.teamID != victim.teamID && ZenUtil.IsActive(damagingPlayer)
                && damage.magnitude > 0.01f)
            {
                reflecting = true;
                try
                {
                    // Negated so the push points the other way, then scaled. An incoming (0, 60)
                    // comes back as roughly (0, -19.8).
                    Vector2 back = -damage * TurtleShell.Thorns;   // a share of the incoming hit, pointed back at the attacker
                    damagingPlayer.data.healthHandler.DoDamage(back, damagingPlayer.transform.position,
                        TurtleShell.Green, null, victim, false, true, true);
                }
                finally { reflecting = false; }
            }
            // Returning false skips the original DoDamage, so a shelled body takes nothing,
            // whether the hit came from an enemy, a teammate, itself, or a source with no player.
            return false;    // and nothing else lands on the shelled body
        }
    }

    /// <summary>Inside the shell, or while barred from shooting, the player won't shoot.</summary>
    [HarmonyPatch(typeof(Gun), "Attack")]
    internal static class TurtleShellGunPatch
    {
        private static bool Prefix(Gun __instance, ref bool __result)
        {
            Player p = __instance.player;
            // Also covers players in ZenUtil.NoShoot, not only shelled ones. Setting __result
            // false reports that no attack took place.
            if (!(TurtleShell.IsShelled(p) || (p != null && ZenUtil.NoShoot.Contains(p.playerID)))) return true;
            __result = false;
            return false;
        }
    }

    // =========================================================================================
    //                  DIAL UP — Analog      (slow out of the dot, then it puts its foot down)
    // =========================================================================================
    public class DialUpRound : BulletMod, IStraightShot
    {
        public const float ConnectTime = 1f;
        public const float SlowFactor = 0.18f;     // leaving the dot
        public const float FastFactor = 2.5f;      // after the connection
        public const float LifeAfterBoost = 2.5f;

        private Vector2 dir;
        private bool boosted;

        protected override void OnBulletStart()
        {
            KeepAlive();
            dir = CrosshairDirection();
            SnapToLine(dir);                       // the dot sits exactly on the line this bullet travels
            move.gravity = 0f;                     // straight until it's asked not to be
            move.velocity = dir * startSpeed * SlowFactor;
        }

        protected override void OnBulletUpdate()
        {
            if (!boosted)
            {
                // Velocity is set again every frame, so gravity, drag or other mods can't bend the
                // slow phase.
                move.velocity = dir * startSpeed * SlowFactor;     // hold the slow line every frame
                // At the switch the speed goes from 0.18× to 2.5×, about 13.9 times faster.
                if (age >= ConnectTime)
                {
                    boosted = true;
                    move.velocity = dir * startSpeed * FastFactor;
                    ZenFx.Burst(bullet.transform.position, new Color(0.5f, 0.9f, 1f, 0.8f), 0.2f, 1.6f, 0.2f);
                }
                return;
            }

            move.velocity = dir * startSpeed * FastFactor;
            // Killed 3.5 s after firing, counting the 1 s connect time. KeepAlive stops any
            // earlier expiry.
            if (age > ConnectTime + LifeAfterBoost) Kill();
        }
    }

    // =========================================================================================
    //                  NO GRAVITY — Separated      (outside the playable area there's no up and down)
    // =========================================================================================
    public class Ufo : StackingEffect
    {
        public const float GravityMult = 0.25f;
        public const float MaxTimeAboveMap = 4f;   // stuck this long => brought back down

        private Player owner;
        private OutOfBoundsHandler oob;
        private float aboveTime;
        private SpriteRenderer saucer;
        private float t;

        private void Start() { owner = GetComponentInParent<Player>(); }

        private OutOfBoundsHandler FindBorder()
        {
            if (oob != null) return oob;
            // The handler is matched by its private data field. It is cached once found, and until
            // then the search runs every frame.
            foreach (OutOfBoundsHandler h in UnityEngine.Object.FindObjectsOfType<OutOfBoundsHandler>())
            {
                CharacterData d = Traverse.Create(h).Field("data").GetValue<CharacterData>();
                if (d != null && owner != null && d == owner.data) { oob = h; break; }
            }
            return oob;
        }

        private void Update()
        {
            if (owner == null) return;
            t += Time.deltaTime;

            if (saucer == null)
                saucer = ZenSprites.MakeSprite("Zen_Saucer", ZenSprites.Load("Spr_Saucer.png", 2.6f), owner.transform.position, Color.white, 14);
            float s = Mathf.Max(0.6f, owner.transform.localScale.x);
            // under the body, bobbing and tipping as it follows the player
            saucer.transform.position = owner.transform.position
                                        + Vector3.down * (0.75f * s) + Vector3.up * Mathf.Sin(t * 4f) * 0.05f;
            saucer.transform.localScale = new Vector3(s, s, 1f);
            saucer.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Sin(t * 2.5f) * 5f);

            OutOfBoundsHandler h2 = FindBorder();
            if (h2 == null) return;

            Vector3 pos = h2.BoundsPointFromWorldPosition(owner.transform.position);
            // Converts to the border's 0..1 frame. x at or below 0, x at or above 1, or y at or
            // below 0 means past a side or the floor. y above 1 on its own is above the roof.
            bool outside = pos.x <= 0f || pos.x >= 1f || pos.y <= 0f;   // bottom drops back into the normal warp

            // only the air above the roof counts as "up high"
            if (pos.y > 1f && !outside) aboveTime += Time.deltaTime;
            else aboveTime = 0f;

            // The handler is switched off while the player is inside the map or above it. This
            // lets them float above the roof for up to 4 s before the normal border acts.
            h2.enabled = outside || aboveTime > MaxTimeAboveMap;   // the border only acts at the sides, the bottom, or after too long above
        }

        private void OnDisable()
        {
            // Turns the border back on, so a removed or disabled card never leaves it off.
            if (oob != null) oob.enabled = true;
            if (saucer != null) UnityEngine.Object.Destroy(saucer.gameObject);
        }

        private void OnDestroy()
        {
            if (oob != null) oob.enabled = true;
            if (saucer != null) UnityEngine.Object.Destroy(saucer.gameObject);
        }

        // ---------------------------------------------------------------------------------------
        // Floating is ModdingUtils' InAirJumpEffect: holding Jump spends many small
        // in-air jumps, one quick tap at a time.
        // ---------------------------------------------------------------------------------------
        internal static void Equip(Player player, Gravity gravity)
        {
            GameObject go = player.gameObject;
            InAirJumpEffect fx = go.GetComponent<InAirJumpEffect>() ?? go.AddComponent<InAirJumpEffect>();
            fx.SetJumpMult(0.12f);
            // A very large pool, so in practice jumps never run out. Each tap costs 1.
            fx.AddJumps(10000f);
            fx.SetCostPerJump(1f);
            fx.SetContinuousTrigger(true);     // hold Jump to keep charging
            fx.SetResetOnWallGrab(true);      // touch a wall and you're back in the air
            // A 0.08 s interval gives 1 / 0.08 = 12.5 charges a second.
            fx.SetInterval(0.08f);           // and the tap rhythm out: about twelve charges a second
        }

        internal static void Unequip(Player player, Gravity gravity)
        {
            InAirJumpEffect fx = player.gameObject.GetComponent<InAirJumpEffect>();
            if (fx != null) UnityEngine.Object.Destroy(fx);
        }
    }

    // =========================================================================================
    //                  AMMO GROWTH — Minimum Wage      (each pick adds 3-10 rounds of starting ammo)
    // =========================================================================================
    public static class AmmoGamble
    {
        public const int Min = 3, Max = 10;

        private static readonly Dictionary<int, Stack<int>> rolls = new Dictionary<int, Stack<int>>();

        public static void Add(Player player, GunAmmo ammo)
        {
            // a roll seeded on the player and the total cards picked game-wide (incl. this one)
            int total = PlayerManager.instance.players.Sum(p => p != null && p.data.currentCards != null ? p.data.currentCards.Count : 0);
            // Every client computes the same seed from shared state, so all get the same roll
            // without syncing. For example, player 1 with 5 total cards gives 7919 + 523645 +
            // 12345 = 543909.
            int seed = player.playerID * 7919 + total * 104729 + 12345;
            // Next's upper bound is exclusive, so Max + 1 makes the range 3 to 10 inclusive.
            int roll = new System.Random(seed).Next(Min, Max + 1);
            ammo.maxAmmo += roll;
            if (!rolls.TryGetValue(player.playerID, out Stack<int> s)) rolls[player.playerID] = s = new Stack<int>();
            // Rolls are kept per player, so Remove can undo the most recent pick, last in first
            // out.
            s.Push(roll);
            // The redraw is a best-effort UI refresh. Any failure is ignored so the ammo change
            // still holds.
            try { Traverse.Create(ammo).Method("ReDrawTotalBullets").GetValue(); }
            catch { }

            // remember the haul; it is shown at the next point start
            pending.TryGetValue(player.playerID, out int sum);
            pending[player.playerID] = sum + roll;
        }

        // ==========
        // Show the haul once per point start (for everyone at once) instead of after each card.

        private static bool registered;
        private static readonly Dictionary<int, int> pending = new Dictionary<int, int>();

        public static void Register()
        {
            // Guards against adding the point-start hook twice, which would show the haul twice.
            if (registered) return;
            registered = true;
            GameModeManager.AddHook(GameModeHooks.HookPointStart, OnPointStart);
        }

        private static IEnumerator OnPointStart(IGameModeHandler gm)
        {
            // Delayed a second after point start, so the text shows on bodies already in place.
            if (pending.Count > 0) Plugin.Instance.ExecuteAfterSeconds(1f, ShowPending);
            yield break;
        }

        private static void ShowPending()
        {
            // Iterates over a copy, since entries are removed from the dictionary during the loop.
            foreach (var kv in pending.ToList())
            {
                Player p = ZenUtil.GetPlayer(kv.Key);
                // Players who are missing or inactive keep their entry, and it is shown at a later
                // point start.
                if (p == null || !ZenUtil.IsActive(p)) continue;
                float s = Mathf.Max(0.7f, p.transform.localScale.x);
                ZenFx.FloatText("+" + kv.Value + " Bullets", p.transform.position + Vector3.up * (1.8f * s + 0.6f),
                    new Color(1f, 0.85f, 0.25f, 1f), 1.1f, 2.5f);
                pending.Remove(kv.Key);
            }
        }

        public static void Remove(Player player, GunAmmo ammo)
        {
            if (rolls.TryGetValue(player.playerID, out Stack<int> s) && s.Count > 0)
                ammo.maxAmmo = Mathf.Max(1, ammo.maxAmmo - s.Pop());
        }
    }

    // =========================================================================================
    //                  CORKSCREW ROUND — Lefty      (spirals down the dot line; dot revealed)
    // =========================================================================================
    public class CorkscrewRound : BulletMod, IStraightShot
    {
        public const float Amplitude = 0.4f;
        public const float Frequency = 55f;

        private Vector2 origin;
        private Vector2 dir;
        private Vector2 side;
        private Transform tf;

        protected override void OnBulletStart()
        {
            dir = CrosshairDirection();
            // The aim direction turned 90° counter-clockwise, used as the axis of the sideways
            // swing.
            side = new Vector2(-dir.y, dir.x);
            move.gravity = 0f;
            move.velocity = dir * startSpeed;
            tf = bullet.transform;
            SnapToLine(dir);                       // the corkscrew wraps the dot line that was asked for
            // The origin is taken after the snap, so the spiral is centred on the dot line.
            origin = tf.position;
        }

        /// <summary>
        /// LateUpdate runs after the movement step, so the position written here is the one that
        /// shows.
        /// </summary>
        private void LateUpdate()
        {
            if (!Live || tf == null) return;
            // hold the core on the aim line at full speed; layer the side-to-side on top
            move.velocity = dir * startSpeed;
            // The core covers startSpeed × age along dir. At 55 rad/s the side swing of ±0.4
            // repeats about every 0.114 s.
            Vector2 target = origin + dir * startSpeed * age + side * Amplitude * Mathf.Sin(age * Frequency);
            tf.position = new Vector3(target.x, target.y, tf.position.z);
        }
    }

    // =========================================================================================
    //                  CIRCLE OF CARE — Hand to Hand      (orbits you, launches on a delay)
    // =========================================================================================
    public class OrbitRound : BulletMod
    {
        public const float Radius = 2.2f;
        public const float Spin = 400f;
        public const float OrbitTime = 2f;
        public const float LaunchSpeedMult = 1.4f;
        public const float LifeAfterLaunch = 3f;

        private float angle;
        private RayCastTrail trail;
        private LayerMask wallMask;
        private float launchedAt = -1f;
        private static readonly Dictionary<int, int> fired = new Dictionary<int, int>();

        protected override void OnBulletStart()
        {
            KeepAlive();
            move.gravity = 0f;
            trail = bullet.GetComponentInChildren<RayCastTrail>();
            if (trail != null) { wallMask = trail.mask; trail.mask = trail.playerMask; }  // while orbiting, ignore walls
            // Counts every shot since load and never resets, so each new orbiter starts 47° past
            // the one before.
            fired.TryGetValue(shooter.playerID, out int shot);
            fired[shooter.playerID] = shot + 1;
            // start spread out and keep charging round, one behind the next
            Vector2 dir = AimedDirection();
            angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg + shot * 47f;
        }

        protected override void OnBulletUpdate()
        {
            if (shooter == null || shooter.data.dead) { Kill(); return; }
            // The floor on dt avoids dividing by zero when a frame has no time.
            float dt = Mathf.Max(0.001f, Time.deltaTime);

            if (launchedAt < 0f)
            {
                angle += Spin * dt;
                // The radius grows from 0.6 at 10 units/s and reaches 2.2 after 0.16 s.
                float r = Mathf.Min(Radius, 0.6f + age * 10f);   // spiral in from the muzzle to the ring
                // Velocity is chosen to land exactly on the ring point by the next frame. The
                // clamp to 250 limits jumps when the shooter teleports.
                Vector2 want = ((Vector2)shooter.transform.position
                               + new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad)) * r
                               - (Vector2)bullet.transform.position) / dt;
                // Clamped so a large gap closes over several frames rather than in a jump.
                move.velocity = Vector2.ClampMagnitude(want, 250f);
                if (age >= OrbitTime) Launch();
                return;
            }

            if (age > launchedAt + LifeAfterLaunch) Kill();
        }

        private void Launch()
        {
            launchedAt = age;
            Vector2 origin = shooter.transform.position;
            Vector2 crosshair = ZenUtil.AimDirection(shooter);

            // the orbit ignored walls, so the ball may sit inside one:
            // step back along the line from the shooter until it reaches open space
            Vector2 toBall = (Vector2)bullet.transform.position - origin;
            float dist = toBall.magnitude;
            float offset = 0.6f + shooter.transform.localScale.x * 0.6f;     // well clear of your own body box
            if (dist > 0.01f)
            {
                // Uses the mask saved before the orbit swapped it, so the cast finds walls.
                RaycastHit2D hit = Physics2D.Raycast(origin, toBall / dist, dist + 0.2f, wallMask);
                if (hit.collider != null)
                {
                    float outAt = hit.distance - 0.3f;       // step out to the near side of the wall the orbit slipped into
                    Vector2 spot = origin + toBall / dist * outAt;
                    // A wall too close to step out from. The ball moves to the aim side instead,
                    // or dies if that side is blocked too.
                    if (outAt < offset)     // the wall sits within the safe zone: out the aim side instead, as long as that isn't a wall too
                    {
                        if (Physics2D.Raycast(origin, crosshair, offset + 0.3f, wallMask).collider != null) { Kill(); return; }
                        spot = origin + crosshair * offset;
                    }
                    bullet.transform.position = new Vector3(spot.x, spot.y, bullet.transform.position.z);
                    // Resets the trail's last position, so the jump isn't swept as one movement
                    // through walls.
                    if (trail != null) Traverse.Create(trail).Field("lastPos").SetValue(bullet.transform.position);  // no raycast across the relocation
                }
            }
            if (trail != null) trail.mask = wallMask;                        // turn wall-bouncing back on

            // mouse players fire at the cursor; otherwise at a point far out along the aim direction
            Vector2 aim = ZenUtil.IsMine(shooter) && ZenUtil.UsesMouse(shooter) ? ZenUtil.AimPoint(shooter) : (Vector2)origin + crosshair * 14f;
            // A cursor closer than 1 unit would give a near-zero or flipped direction, so the far
            // aim point is used instead.
            if (Vector2.Distance(aim, (Vector2)bullet.transform.position) < 1f) aim = (Vector2)origin + crosshair * 14f;
            Vector2 fire = (aim - (Vector2)bullet.transform.position).normalized;
            move.velocity = fire * startSpeed * LaunchSpeedMult;
        }
    }

    // =========================================================================================
    //                  TUMBLEWEED ROUND — Vagabond      (landing starts a roller that travels along the ground)
    // =========================================================================================
    // The roller is its own little object: it rolls along the surface with a spinning picture,
    // hits enemies it passes and comes apart when its time is up.
    public class TumbleweedRoller : MonoBehaviour
    {
        public const float Radius = 0.45f;
        public const float Speed = 9f;
        public const float Life = 3.5f;
        public const float DamageFactor = 0.6f;
        public const float RehitDelay = 0.6f;     // so nobody is ground down in a single pass
        public const float KnockSpeed = 140f;     // sideways shove on whoever it hits
        public const float KnockUp = 30f;
        private Player owner;
        private float dirX;
        private float age;
        private float vy;
        private float damage;
        private SpriteRenderer sr;
        private readonly Dictionary<int, float> lastHit = new Dictionary<int, float>();

        // shove the victim along the roll, with a little lift
        [UnboundRPC]
        private static void RPCA_Bump(int victimId, float dx)
        {
            Player p = ZenUtil.GetPlayer(victimId);
            if (p == null) return;
            ZenFx.Puff(p.transform.position, new Color(0.8f, 0.7f, 0.5f), 6, 5f, 0.15f, 0.4f);
            // Every client shows the puff, but only the victim's owner applies the push, so it is
            // applied once.
            if (ZenUtil.IsMine(p)) ZenUtil.AddVelocity(p, new Vector2(Mathf.Sign(dx), 0f) * KnockSpeed + Vector2.up * KnockUp);
        }

        public void Init(Player o, Vector2 at, float dx)
        {
            owner = o; dirX = dx;
            transform.position = at;
            damage = ZenUtil.BulletDamage(o) * DamageFactor;
            sr = ZenSprites.MakeSprite("Zen_TumbleweedSprite", ZenSprites.Load("Spr_Tumbleweed.png", 1.08f), at, Color.white, 14);
            sr.transform.SetParent(transform, true);      // ride along with the roller
            ZenFx.Puff(at, new Color(0.8f, 0.7f, 0.5f), 6, 3f, 0.15f, 0.4f);
        }

        private void Update()
        {
            if (owner == null) { Destroy(gameObject); return; }
            age += Time.deltaTime;
            if (age > Life) { ZenFx.Puff(transform.position, new Color(0.8f, 0.7f, 0.5f), 8, 4f, 0.15f, 0.4f); Destroy(gameObject); return; }

            Vector2 pos = transform.position;
            float dt = Time.deltaTime;

            // walls turn it around
            if (Physics2D.Raycast(pos, new Vector2(dirX, 0f), Radius + Speed * dt + 0.05f, ZenUtil.GroundMask).collider != null)
                dirX = -dirX;
            pos.x += dirX * Speed * dt;

            // keep on the surface: snap down if there's floor under it, otherwise it falls
            RaycastHit2D down = Physics2D.Raycast(pos + Vector2.up * 0.5f, Vector2.down, Radius + 0.9f, ZenUtil.GroundMask);
            // Snaps to the floor only while not rising, so a hop gets to leave the ground.
            if (down.collider != null && vy <= 0f)
            {
                pos.y = down.point.y + Radius;
                // every so often it gets a small hop on the spot
                vy = Mathf.Abs(Mathf.Sin(age * 7f)) > 0.97f ? 6f : 0f;
            }
            else
            {
                // KnockUp is reused as gravity, at 30 units/s².
                vy -= KnockUp * dt;
                pos.y += vy * dt;
            }
            transform.position = pos;

            if (sr != null)
            {
                sr.transform.position = pos;
                // spin: omega = v / r, r = Radius (in a unit world that's what the picture is sized against)
                sr.transform.Rotate(0f, 0f, -dirX * Speed / Radius * Mathf.Rad2Deg * dt);
                // Alpha starts to fall in the last third of a second.
                sr.color = new Color(1f, 1f, 1f, Mathf.Clamp01((Life - age) * 3f));   // and fades out at the end
            }

            // Damage and shoves run only on the owner's client, so each hit is applied once.
            if (!ZenUtil.IsMine(owner)) return;   // damage is authority-only
            foreach (Player p in ZenUtil.Enemies(owner, pos, 3f, false))
            {
                // Timed by the roller's own age, so the same player can be hit again only after
                // 0.6 s.
                if (lastHit.TryGetValue(p.playerID, out float t) && age - t < RehitDelay) continue;
                if (Vector2.Distance(pos, p.transform.position) > ZenUtil.HitRadius(p) + Radius) continue;
                lastHit[p.playerID] = age;
                ZenUtil.Damage(owner, p, damage, new Vector2(dirX, 0.4f));
                NetworkingManager.RPC(typeof(TumbleweedRoller), nameof(RPCA_Bump), p.playerID, dirX);   // and shoves whoever it ran into
            }
        }
    }

    public class TumbleweedRound : BulletMod
    {
        protected override void OnBulletUpdate()
        {
            Vector2 v = move.velocity;
            if (v.sqrMagnitude < 0.01f) return;
            Vector2 pos = bullet.transform.position;
            // Casts 1.5 frames ahead plus a margin, so a fast round can't skip past thin ground
            // between frames.
            float reach = v.magnitude * Time.deltaTime * 1.5f + 0.3f;
            RaycastHit2D hit = Physics2D.Raycast(pos, v.normalized, reach, ZenUtil.GroundMask);
            // Only surfaces facing mostly upward count, with a normal y of 0.6 or more, about 53°
            // from the horizontal at the steepest. Walls and ceilings are ignored.
            if (hit.collider == null || hit.normal.y < 0.6f) return;
            if (hit.collider.GetComponentInParent<Player>() != null) return;   // not off the people

            // on landing the bullet turns into a roller that travels along the surface
            GameObject thing = new GameObject("Zen_Tumbleweed");
            thing.transform.SetParent(ZenSprites.Root, false);
            // Spawned 0.45 off the surface, matching the roller's Radius. The roll direction
            // follows the round's horizontal travel.
            thing.AddComponent<TumbleweedRoller>().Init(shooter, hit.point + hit.normal * 0.45f, v.x >= 0f ? 1f : -1f);
            Kill();
        }
    }
}
