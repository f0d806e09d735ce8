/*
 * Runs a key-triggered throw-and-capture ability across networked clients. The owner's client aims
 * and broadcasts the throw, and every client then animates an OrbThrown ball. Only the owner's
 * copy of the ball tests for contact and sends either a fizzle (target blocking) or a capture with
 * a pre-rolled result. CaptureFx pins the victim and lists them in the shared Captured set, which
 * the damage patch reads to drop hits to and from them. On a catch it kills the victim; on a
 * failed catch it stuns them. While a throw is in progress the cooldown is parked at Busy, and
 * Done later sets the real cooldown.
 */
using System.Collections.Generic;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    public class Pokeball : KeyAbility
    {
        public const float CooldownSeconds = 10f;
        public const float MissCooldown = 5f;
        /// <summary>
        /// Placeholder cooldown while a throw is in progress; any value above Cooldown is treated
        /// as busy by Update and ResetSpawns.
        /// </summary>
        internal const float Busy = 999f;
        public const float ThrowSpeed = 24f;
        /// <summary>
        /// Rolled once on the owner's client when the ball touches a target; only the bool result
        /// is sent, so every client shows the same outcome.
        /// </summary>
        public const float CatchChance = 0.1f;
        public const float EscapeStun = 1.5f;

        /// <summary>
        /// Player IDs currently frozen by a CaptureFx, shared by all instances; changed only
        /// through CaptureFx.Freeze and read by PokeballDamagePatch.
        /// </summary>
        internal static readonly HashSet<int> Captured = new HashSet<int>();
        internal static readonly Color Glow = new Color(0.4f, 0.85f, 0.55f, 1f);
        /// <summary>
        /// The ball this ability has in flight on this client; set by RPCA_Throw and cleared by a
        /// fizzle, a capture or OrbThrown.Fade.
        /// </summary>
        internal OrbThrown thrown;
        /// <summary>
        /// Captures started by this owner; destroyed entries compare equal to null under Unity and
        /// are pruned in Update.
        /// </summary>
        internal readonly List<CaptureFx> captures = new List<CaptureFx>();
        /// <summary>
        /// Seconds the ability has been busy with neither a ball nor a capture alive.
        /// </summary>
        private float lostFor;

        /// <summary>
        /// Falls back to "Player N" with N = playerID + 1 (ID 0 gives "Player 1") when there is no
        /// network nickname or reading it throws.
        /// </summary>
        internal static string NameOf(Player p)
        {
            string nick = null;
            try { if (p.data.view != null && p.data.view.Owner != null) nick = p.data.view.Owner.NickName; } catch { }
            return !string.IsNullOrEmpty(nick) ? nick : "Player " + (p.playerID + 1);
        }
        protected override KeyCode Key => Plugin.PokeballKey.Value;
        protected override float BaseCooldown => CooldownSeconds;
        protected override Color PipColor => Glow;

        /// <summary>
        /// Throws from 0.6 above the player toward the aim point, or to the right if the aim point
        /// lies within 0.1 units. The speed is 24 along that direction plus 4 upward, so aiming
        /// straight right gives (24, 4). The cooldown is parked at Busy until Done runs.
        /// </summary>
        protected override bool OnActivateOwner()
        {
            Vector2 start = (Vector2)player.transform.position + Vector2.up * 0.6f;
            Vector2 v = ZenUtil.AimPoint(player) - start;
            v = v.sqrMagnitude > 0.01f ? v.normalized : Vector2.right;
            Vector2 vel = v * ThrowSpeed + Vector2.up * 4f;
            cooldownLeft = Busy;
            NetworkingManager.RPC(typeof(Pokeball), nameof(RPCA_Throw), player.playerID,
                start.x, start.y, vel.x, vel.y);
            return false;
        }

        internal void Done(bool caught)
        {
            // Only the owner's client changes its cooldown. A catch gives the full Cooldown; a
            // miss gives 5 × 0.8^(Stacks − 1), for example 3.2 s with 3 stacks and 5 s with 0 or 1
            // stack.
            if (player != null && ZenUtil.IsMine(player))
                cooldownLeft = caught ? Cooldown : MissCooldown * Mathf.Pow(0.8f, Mathf.Max(0, Stacks - 1));
        }

        protected override void Update()
        {
            base.Update();
            if (player == null || !ZenUtil.IsMine(player)) { lostFor = 0f; return; }
            // Idle means the cooldown is at or below Cooldown; only a busy owner counts lost time.
            if (cooldownLeft <= Cooldown) { lostFor = 0f; return; }
            captures.RemoveAll(c => c == null);
            // if both ball and capture disappear (left the area etc.), free self
            lostFor = thrown == null && captures.Count == 0 ? lostFor + Time.deltaTime : 0f;
            // After more than a second with nothing alive, the miss cooldown is applied so the
            // ability cannot stay stuck at Busy.
            if (lostFor > 1f) { lostFor = 0f; Done(false); }
        }

        protected override void ResetSpawns()
        {
            if (thrown != null) Object.Destroy(thrown.gameObject);
            thrown = null;
            foreach (var c in captures) if (c != null) Object.Destroy(c.gameObject);
            captures.Clear();
            // A busy cooldown is cleared to zero rather than left at 999 once its ball and
            // captures are gone.
            if (cooldownLeft > Cooldown) cooldownLeft = 0f;
        }

        [UnboundRPC]
        private static void RPCA_Throw(int ownerId, float x, float y, float vx, float vy)
        {
            // Runs on every client. Any earlier ball is destroyed before the reference is
            // replaced, so each ability has one ball.
            Player owner = ZenUtil.GetPlayer(ownerId);
            Pokeball p = ZenUtil.GetEffect<Pokeball>(owner);
            if (owner == null || p == null) return;
            if (p.thrown != null) Object.Destroy(p.thrown.gameObject);
            SpriteRenderer ball = ZenSprites.MakeSprite("Zen_Orb", ZenSprites.Load("Spr_CaptureOrb.png", 0.75f),
                new Vector2(x, y), Color.white, 16);
            p.thrown = ball.gameObject.AddComponent<OrbThrown>();
            p.thrown.Init(owner, new Vector2(vx, vy));
        }

        [UnboundRPC]
        internal static void RPCA_Fizzle(int ownerId, float x, float y)
        {
            // Sent by the owner's ball when the target was blocking. Done(false) applies the miss
            // cooldown on the owner's client only.
            Pokeball p = ZenUtil.GetEffect<Pokeball>(ZenUtil.GetPlayer(ownerId));
            if (p != null && p.thrown != null) { Object.Destroy(p.thrown.gameObject); p.thrown = null; }
            if (p != null) p.Done(false);
            ZenFx.Puff(new Vector3(x, y, 0f), new Color(0.6f, 0.55f, 0.7f, 0.8f), 8, 4f, CatchChance, 0.3f);
            ZenAudio.Play("Sfx_Wiggle.wav", 0.35f, 0.8f);
        }

        [UnboundRPC]
        internal static void RPCA_Capture(int ownerId, int victimId, bool caught, float x, float y)
        {
            Player owner = ZenUtil.GetPlayer(ownerId);
            Player victim = ZenUtil.GetPlayer(victimId);
            Pokeball p = ZenUtil.GetEffect<Pokeball>(owner);
            // The ball is removed before the player checks, so it disappears even if a player can
            // no longer be found.
            if (p != null && p.thrown != null) { Object.Destroy(p.thrown.gameObject); p.thrown = null; }
            if (owner == null || victim == null) return;
            GameObject host = new GameObject("Zen_Capture");
            host.transform.SetParent(ZenSprites.Root, false);
            CaptureFx fx = host.AddComponent<CaptureFx>();
            fx.Init(owner, victim, caught, new Vector2(x, y));
            // Registering the capture keeps the owner's Update from treating the throw as lost
            // while the capture plays.
            if (p != null) p.captures.Add(fx);
        }
    }

    // While someone is captured, damage taken by them and damage dealt by them is ignored.
    [HarmonyLib.HarmonyPatch(typeof(HealthHandler), nameof(HealthHandler.DoDamage), new[]
        { typeof(Vector2), typeof(Vector2), typeof(Color), typeof(GameObject), typeof(Player), typeof(bool), typeof(bool), typeof(bool) })]
    internal static class PokeballDamagePatch
    {
        // Returning false skips the original DoDamage. The early exit keeps the common case with
        // no captures to one check.
        private static bool Prefix(HealthHandler __instance, Player damagingPlayer)
        {
            if (Pokeball.Captured.Count == 0) return true;
            Player victim = __instance.GetComponent<Player>();
            if (victim != null && Pokeball.Captured.Contains(victim.playerID)) return false;
            if (damagingPlayer != null && Pokeball.Captured.Contains(damagingPlayer.playerID)) return false;
            return true;
        }
    }

    // Flies in an arc, bounces off the ground up to twice, then fades.
    // Contact is checked against every enemy in range every frame.
    public class OrbThrown : MonoBehaviour
    {
        public const float Gravity = 26f;
        public const float Radius = 0.36f;

        /// <summary>
        /// The remaining fields: sent ensures that one ball sends at most one RPC.
        /// </summary>
        private Player owner;
        private Vector2 vel;
        private float age;
        private int bounces;
        private bool sent;

        public void Init(Player o, Vector2 v)
        {
            owner = o; vel = v;
            ZenCleanup.OnReset += Kill;
        }

        private void OnDestroy() { ZenCleanup.OnReset -= Kill; }

        /// <summary>
        /// The Unity null check skips objects that are already destroyed when the reset event
        /// fires.
        /// </summary>
        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            if (owner == null) { Destroy(gameObject); return; }
            float dt = Time.deltaTime;
            age += dt;
            // A ball that is still flying after 3 s fades out as a miss.
            if (age > 3f) { Fade(); return; }

            vel.y -= Gravity * dt;
            Vector2 pos = transform.position;
            Vector2 step = vel * dt;
            // Sweeps the ball's circle along this frame's step against ground so that fast balls
            // cannot pass through thin surfaces.
            RaycastHit2D hit = Physics2D.CircleCast(pos, Radius, step.normalized, step.magnitude,
                ZenUtil.GroundMask);
            // Colliders belonging to a player do not count as ground; the ball moves through them
            // and the enemy test below handles contact.
            if (hit.collider != null && hit.collider.GetComponentInParent<Player>() == null)
            {
                // The ball is set just off the surface and reflected at half speed. The third
                // bounce ends the flight.
                pos = hit.centroid + hit.normal * 0.02f;
                vel = Vector2.Reflect(vel, hit.normal) * 0.5f;
                if (++bounces > 2) { Fade(); return; }
                ZenAudio.Play("Sfx_Wiggle.wav", 0.2f, 1.4f);
            }
            else pos += step;
            transform.position = pos;
            transform.Rotate(0f, 0f, -vel.x * 35f * dt);

            // Only the owner's client tests contact, once per ball; other clients just animate
            // until an RPC removes the ball.
            if (sent || !ZenUtil.IsMine(owner)) return;
            foreach (Player t in ZenUtil.Enemies(owner, pos, 4f))
            {
                // Contact happens at 0.85 of the target's hit radius plus the ball radius, checked
                // against enemies within 4 units.
                if (Vector2.Distance(pos, t.transform.position) <= ZenUtil.HitRadius(t) * 0.85f + Radius)
                {
                    sent = true;
                    if (t.data.block != null && t.data.block.IsBlocking())
                        NetworkingManager.RPC(typeof(Pokeball), nameof(Pokeball.RPCA_Fizzle),
                            owner.playerID, pos.x, pos.y);
                    else
                        NetworkingManager.RPC(typeof(Pokeball), nameof(Pokeball.RPCA_Capture),
                            owner.playerID, t.playerID, Random.value < Pokeball.CatchChance, pos.x, pos.y);
                    return;
                }
            }
        }

        private void Fade()
        {
            Pokeball p = ZenUtil.GetEffect<Pokeball>(owner);
            // Clears the ability and applies the miss cooldown only if this ball is still the
            // current one.
            if (p != null && p.thrown == this) { p.thrown = null; p.Done(false); }
            ZenFx.Puff(transform.position, new Color(0.6f, 0.55f, 0.7f, 0.7f), 5, 3f, 0.08f, 0.3f);
            Destroy(gameObject);
        }
    }

    // Phases: open (capture + pull in), near-center wiggles, then the result.
    public class CaptureFx : MonoBehaviour
    {
        /// <summary>
        /// Phase times in seconds of age. Wiggles start at 0.8, repeat every 0.7 and each lasts
        /// 0.42, which gives wiggles at 0.8–1.22, 1.5–1.92 and 2.2–2.62. The result comes at 2.85,
        /// and a catch lingers 0.9 s after that.
        /// </summary>
        private const float OpenT = 0.35f;
        private const float Wiggle1 = 0.8f;
        private const float WiggleGap = 0.7f;
        private const float WiggleT = 0.42f;
        private const float ResultT = 2.85f;
        private const float AfterT = 0.9f;

        private Player owner, victim;
        private bool caught, resolved, frozen;
        private float age;
        private float size;
        private Vector2 anchor;       // captured center stays pinned here
        /// <summary>
        /// Contact point the orb travels from toward the anchor.
        /// </summary>
        private Vector2 from;
        private SpriteRenderer orb, core;
        private int wiggles;

        public void Init(Player o, Player v, bool c, Vector2 hitAt)
        {
            owner = o; victim = v; caught = c; from = hitAt;
            // The victim's position at capture becomes the pin point, and the effect size is 2.5
            // times their hit radius.
            anchor = v.transform.position;
            size = ZenUtil.HitRadius(v) * 2.5f;
            orb = ZenSprites.MakeSprite("Zen_CaptureOrb", ZenSprites.Load("Spr_CaptureOrb.png"), hitAt, Color.white, 22);
            orb.transform.SetParent(transform, true);
            orb.transform.localScale = Vector3.one * 0.75f;
            core = ZenSprites.MakeSprite("Zen_CaptureCore", ZenSprites.Load("Spr_CaptureCore.png"), hitAt, new Color(1f, 1f, 1f, 0f), 23);
            core.transform.SetParent(transform, true);
            // The victim is frozen at once, so damage and shooting stop from the first frame of
            // the capture.
            Freeze(true);
            ZenAudio.Play("Sfx_OrbOpen.wav", 0.45f, 1f);
            ZenFx.Burst(anchor, new Color(0.85f, 1f, AfterT, 0.85f), 0.4f, size * 1.6f, 0.3f);
            ZenFx.Burst(anchor, new Color(Pokeball.Glow.r, Pokeball.Glow.g, Pokeball.Glow.b, 0.5f), 0.6f, size * 2.4f, 0.45f);
            ZenCleanup.OnReset += Kill;
        }

        /// <summary>
        /// Releasing here frees the victim however the effect ends, whether by reset, by an
        /// inactive victim or by a missing owner.
        /// </summary>
        private void OnDestroy() { ZenCleanup.OnReset -= Kill; Freeze(false); }

        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Freeze(bool on)
        {
            // No-op for a null victim or a repeated state, so add and remove stay paired.
            if (victim == null || frozen == on) return;
            frozen = on;
            if (on)
            {
                ZenUtil.NoShoot.Add(victim.playerID);
                Pokeball.Captured.Add(victim.playerID);
            }
            else
            {
                ZenUtil.NoShoot.Remove(victim.playerID);
                Pokeball.Captured.Remove(victim.playerID);
            }
        }

        private void FixedUpdate()
        {
            // Runs only on the client where the victim IsMine, and pins them each physics step
            // with zero velocity.
            if (!frozen || victim == null || !ZenUtil.IsMine(victim) || !ZenUtil.IsActive(victim)) return;
            victim.transform.position = new Vector3(anchor.x, anchor.y, victim.transform.position.z);
            ZenUtil.SetVelocity(victim, Vector2.zero);
        }

        private void Update()
        {
            if (owner == null || victim == null) { Destroy(gameObject); return; }
            float dt = Time.deltaTime;
            age += dt;

            // If the victim goes inactive before the result, the effect is dropped; OnDestroy
            // releases them.
            if (!resolved && !ZenUtil.IsActive(victim)) { Destroy(gameObject); return; }

            if (!resolved)
            {
                float open = Mathf.Clamp01(age / OpenT);
                // Ease-out: at age 0.175, open is 0.5 and e is 0.75. The sine term adds an arc up
                // to 0.6 high on the way to the anchor.
                float e = 1f - (1f - open) * (1f - open);
                orb.transform.position = (Vector2)Vector2.Lerp(from, anchor, e)
                    + Vector2.up * Mathf.Sin(open * Mathf.PI) * 0.6f;
                float s = Mathf.Lerp(0.75f, size, e);
                float wob = 0f;
                float t = age - Wiggle1;
                if (t >= 0f)
                {
                    // For example, at age 1.6, t is 0.8, n is 1 and w is 0.1, which is under 0.42,
                    // so the second wiggle is playing.
                    int n = Mathf.FloorToInt(t / WiggleGap), ph = n;
                    float w = t - n * WiggleGap;
                    if (ph < 3 && w < WiggleT)
                    {
                        // The wiggles counter plays each wiggle's sound once, with pitch rising
                        // 0.05 per wiggle.
                        if (ph >= wiggles) { wiggles = ph + 1; ZenAudio.Play("Sfx_Wiggle.wav", 0.45f, 1f + ph * 0.05f); }
                        float u = w / WiggleT;
                        // One full swing of up to 24 degrees, shrinking to 70% by the end of the
                        // wiggle.
                        wob = Mathf.Sin(u * Mathf.PI * 2f) * 24f * (1f - u * 0.3f);
                        if (Random.value < 0.25f)
                            ZenFx.Puff(anchor + Vector2.down * size * 0.45f, new Color(0.7f, 0.65f, 0.6f, 0.6f), 1, 2f, 0.07f, 0.25f);
                    }
                }
                orb.transform.localScale = Vector3.one * s * (1f + Mathf.Sin(age * 9f) * 0.015f);
                orb.transform.rotation = Quaternion.Euler(0f, 0f, wob);
                core.transform.position = orb.transform.position;
                core.transform.localScale = Vector3.one * s * WiggleT;
                // The core stays invisible while opening, then pulses.
                core.color = new Color(1f, 1f, 1f, age > OpenT ? OpenT + OpenT * Mathf.Abs(Mathf.Sin(age * 6f)) : 0f);

                if (age >= ResultT) Resolve();
                return;
            }

            float rt = age - ResultT;
            if (caught)
            {
                // Alpha stays full until 0.5 s after the result, then fades out by 0.9 s; at 0.7 s
                // it is half.
                float fade = Mathf.Clamp01((rt - 0.5f) / (AfterT - 0.5f));
                orb.color = new Color(1f, 1f, 1f, 1f - fade);
                core.color = new Color(1f, 1f, 1f, (1f - fade) * 0.9f);
                orb.transform.rotation = Quaternion.identity;
            }
            // Only the caught path reaches here, because a failed catch destroys the object inside
            // Resolve.
            if (rt >= AfterT) Destroy(gameObject);
        }

        private void Resolve()
        {
            resolved = true;
            Pokeball p = ZenUtil.GetEffect<Pokeball>(owner);
            // Called on every client, but Done only sets the cooldown on the owner's client.
            if (p != null) p.Done(caught);
            Vector2 at = orb.transform.position;

            if (caught)
            {
                // The release must come before the kill damage below, or PokeballDamagePatch would
                // drop it while the victim is still in Captured.
                Freeze(false);
                ZenAudio.Play("Sfx_Catch.wav", 0.5f);
                ZenFx.FloatText(Pokeball.NameOf(victim) + " added to Pokedex!",
                    at + Vector2.up * (size * 0.6f + 1f), new Color(0.95f, 0.8f, 0.3f, 1f), 1.8f, 2f);
                core.color = Color.white;
                ZenFx.Burst(at, new Color(0.95f, 0.9f, 0.6f, 0.7f), size * 0.4f, size * 1.4f, 0.3f);
                for (int i = 0; i < 3; i++)
                {
                    SpriteRenderer star = ZenSprites.MakeSprite("Zen_CatchStar",
                        ZenSprites.Load("Spr_Star.png"), at + Vector2.up * size * 0.4f, Color.white, 24);
                    star.transform.localScale = Vector3.one * 0.45f;
                    // Three stars launch at x speeds −3.5, 0 and 3.5 with 9 upward and live 0.9 s.
                    star.gameObject.AddComponent<Fling>().Init(
                        new Vector2((i - 1) * 3.5f, 9f), AfterT, 300f, 14f);
                }
                // Only the owner deals the damage, at least 9999 or 50 times the victim's max
                // health.
                if (ZenUtil.IsMine(owner)) ZenUtil.Damage(owner, victim, Mathf.Max(9999f, victim.data.maxHealth * 50f), Vector2.up);
            }
            else
            {
                Freeze(false);
                ZenAudio.Play("Sfx_Escape.wav", 0.5f);
                ZenFx.FloatText("Catch failed!", at + Vector2.up * (size * 0.6f + 1f),
                    new Color(0.9f, 0.35f, 0.3f, 1f), 1.8f, 1.6f);
                ZenFx.Burst(at, new Color(1f, 1f, 1f, 0.9f), size * 0.3f, size * 2f, 0.3f);
                ZenFx.Burst(at, new Color(Pokeball.Glow.r, Pokeball.Glow.g, Pokeball.Glow.b, 0.6f),
                    size * 0.5f, size * 2.8f, 0.45f);
                ZenFx.Puff(at, new Color(0.75f, 0.95f, 0.8f, 0.9f), 16, 9f, 0.14f, 0.45f);
                for (int i = 0; i < 4; i++)
                {
                    // Four shards fly out at 0, 90, 180 and 270 degrees.
                    float ang = 90f * i;
                    Vector2 dir = (Vector2)(Quaternion.Euler(0, 0, ang) * Vector3.up);
                    SpriteRenderer shard = ZenSprites.MakeSprite("Zen_OrbShard",
                        ZenSprites.Load("Spr_CaptureShard.png", size), at + dir * size * 0.25f, Color.white, 22);
                    shard.transform.rotation = Quaternion.Euler(0f, 0f, ang);
                    shard.gameObject.AddComponent<Fling>().Init(
                        dir * 9f + Vector2.up * 4f, 0.8f, Random.Range(-500f, 500f), 30f);
                }
                if (victim.data.stunHandler != null) victim.data.stunHandler.AddStun(Pokeball.EscapeStun);
                Destroy(orb.gameObject);
                Destroy(core.gameObject);
                orb = null; core = null;
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Ballistic sprite: full alpha for 60% of its life, then a linear fade; with a 0.9 s life
        /// the fade starts at 0.54 s.
        /// </summary>
        private class Fling : MonoBehaviour
        {
            private Vector2 vel;
            private float life, age, spin, grav;
            private SpriteRenderer sr;
            public void Init(Vector2 v, float l, float s, float g)
            { vel = v; life = l; spin = s; grav = g; sr = GetComponent<SpriteRenderer>(); ZenCleanup.OnReset += Kill; }
            private void OnDestroy() { ZenCleanup.OnReset -= Kill; }
            private void Kill() { if (this != null) Destroy(gameObject); }
            private void Update()
            {
                float dt = Time.deltaTime;
                age += dt;
                if (age >= life) { Destroy(gameObject); return; }
                vel.y -= grav * dt;
                transform.position += (Vector3)(vel * dt);
                transform.Rotate(0f, 0f, spin * dt);
                Color c = sr.color;
                c.a = 1f - Mathf.Clamp01((age - life * 0.6f) / (life * 0.4f));
                sr.color = c;
            }
        }
    }
}
