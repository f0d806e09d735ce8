/*
 * The owner's block picks a target and broadcasts a call, and every client then spawns its own
 * BusterMissile that falls straight down from above, carving terrain as it goes. Only the owner's
 * copy decides when to detonate: on contact, once it is 6 units below the locked target, or when
 * its 4s life runs out. That copy deals the falloff damage locally and broadcasts the blast. Each
 * client then ends its copy of that owner's missile, plays effects, carves a crater and knocks
 * back the enemies it controls.
 */
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Block to call a missile on the nearest enemy. From off the top of the
    // screen it drills down through the floor above the target's x, and
    // detonates on touching an enemy, once it is well below the target, or
    // when its fuse runs out. The blast deals 2x bullet damage at the centre
    // falling off to 0.35x at the edge, and knocks enemies away.
    public class BunkerBuster : BlockAbility
    {
        public const float CooldownTime = 3f;
        protected override float BaseCooldown { get { return CooldownTime; } }
        protected override Color PipColor { get { return new Color(1f, 0.55f, 0.2f, 1f); } }

        // 2 at the centre, 0.35 at the edge.
        public const float BlastRadius = 4.5f, CenterDamage = 2f, EdgeDamage = 0.35f, Knock = 55f;

        /// <summary>
        /// Takes the first enemy that ZenUtil.Enemies yields within 500 units. With no enemy it
        /// returns false and nothing is sent.
        /// </summary>
        protected override bool OnBlockOwner()
        {
            Player target = null;
            foreach (var e in ZenUtil.Enemies(player, player.transform.position, 500f, false)) { target = e; break; }
            if (target == null) return false;
            // The spawn height defaults to 25 above the target. When ScreenBounds succeeds, it is
            // replaced by 4 above the top screen edge, so the missile enters from off screen.
            float y = target.transform.position.y + 25f;
            Vector2 mn, mx;
            if (ZenUtil.ScreenBounds(out mn, out mx)) y = mx.y + 4f;
            // Only the target's x at call time is sent. The missile then moves only along y, so it
            // stays on that column even if the target walks away.
            NetworkingManager.RPC(typeof(BunkerBuster), nameof(RPCA_Call), player.playerID, target.playerID,
                target.transform.position.x, y);
            return true;
        }

        /// <summary>
        /// Runs on every client. A missing owner cancels the spawn, but a missing target still
        /// spawns a missile, which then relies on contact or the fuse.
        /// </summary>
        [UnboundRPC]
        static void RPCA_Call(int ownerId, int targetId, float x, float y)
        {
            var owner = ZenUtil.GetPlayer(ownerId);
            var target = ZenUtil.GetPlayer(targetId);
            if (owner == null) return;
            var go = new GameObject("Zen_BunkerBuster");
            go.transform.SetParent(ZenSprites.Root, false);
            go.AddComponent<BusterMissile>().Init(owner, target, new Vector2(x, y));
            ZenAudio.Play("Sfx_SpinRev.wav", 0.05f, 0.6f);
        }

        /// <summary>
        /// Runs on every client, the sender included. Each BusterMissile whose Owner is this player
        /// is ended without damage. The sender's own missile already has done set, so its Explode
        /// returns at once.
        /// </summary>
        [UnboundRPC]
        internal static void RPCA_Boom(int ownerId, float x, float y)
        {
            var owner = ZenUtil.GetPlayer(ownerId);
            Vector2 at = new Vector2(x, y);
            // Only the missile that owns it.
            foreach (var m in Object.FindObjectsOfType<BusterMissile>())
                if (m.Owner == owner) m.Explode(at, false);
            BusterMissile.BlastFx(at);
            // The seed comes from the received coordinates, so every client carves the same six
            // points.
            var rng = new System.Random(x.GetHashCode() ^ y.GetHashCode());
            for (int i = 0; i < 6; i++)
            {
                // Taking the square root of a uniform value spreads the points evenly over a disc
                // of radius 1.2 instead of bunching them at the centre.
                float a = (float)rng.NextDouble() * Mathf.PI * 2f, r = Mathf.Sqrt((float)rng.NextDouble()) * 1.2f;
                var o = at + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * r;
                var c = Breacher.SolidAt(o);
                if (c != null) WallCarver.Carve(c, o, 2f);
            }
            if (owner == null) return;
            foreach (var v in PlayerManager.instance.players)
            {
                // Knockback is applied only by the client that controls each victim, and it skips
                // teammates and inactive players. Damage was already dealt by the owner in
                // Explode.
                if (v == null || v.teamID == owner.teamID || !ZenUtil.IsMine(v) || !ZenUtil.IsActive(v)) continue;
                Vector2 d = (Vector2)v.transform.position - at;
                if (d.magnitude > BlastRadius + ZenUtil.HitRadius(v)) continue;
                // att runs from 1 at the centre to 0.4 at BlastRadius and stays at 0.4 beyond it.
                // For example, at 2.25 away it is 1 - 0.5 * 0.6 = 0.7, giving a knock of 38.5.
                float att = 1f - Mathf.Clamp01(d.magnitude / BlastRadius) * 0.6f;
                // Pushes away from the blast, tilted upward by half a unit and renormalised. A
                // player almost exactly at the centre is sent straight up.
                ZenLaunch.Launch(v, ((d.sqrMagnitude > 0.01f ? d.normalized : Vector2.up) + Vector2.up * 0.5f).normalized,
                    Knock * att, 0.25f, false, true);
            }
        }
    }

    public class BusterMissile : MonoBehaviour
    {
        public const float Speed = 32f, Life = 4f;

        Player owner, target;
        Vector2 pos;
        float age;
        /// <summary>
        /// Starts high so that the first substep may carve straight away.
        /// </summary>
        float sinceCut = 99f;
        float lastY;
        /// <summary>
        /// Once set, Update stops and any further Explode call returns early.
        /// </summary>
        bool done;
        SpriteRenderer body;

        internal Player Owner { get { return owner; } }

        public void Init(Player o, Player t, Vector2 at)
        {
            owner = o; target = t; pos = at; lastY = at.y;
            body = ZenSprites.MakeSprite("Zen_BusterBody", ZenSprites.Load("Spr_Drill.png", 1.6f), pos,
                new Color(0.55f, 0.58f, 0.6f, 1f), 17);
            body.transform.rotation = Quaternion.Euler(0, 0, -90f);   // point the drill down
            ZenCleanup.OnReset += Kill;
        }

        void Kill() { if (this != null) Destroy(gameObject); }
        void OnDestroy() { ZenCleanup.OnReset -= Kill; if (body != null) Destroy(body.gameObject); }

        void Update()
        {
            if (done) return;
            float dt = Time.deltaTime;
            age += dt;
            if (age >= Life) { OwnerBoom(); return; }

            float step = Speed * dt;
            // Splits each frame's fall into substeps of at most 0.2 units. At 60 fps the step is
            // about 0.533, so sub is 3 and each substep is about 0.178 units.
            int sub = Mathf.Max(1, Mathf.CeilToInt(step / 0.2f));
            for (int s = 0; s < sub; s++)
            {
                pos.y -= step / sub;
                // Cut on distance travelled, not time.
                sinceCut += step / sub;
                // A carve is attempted only after 0.6 units since the last successful one. A
                // failed Carve leaves sinceCut as it is, so it retries every substep.
                if (sinceCut < 0.6f) continue;
                var c = Breacher.SolidAt(pos);
                if (c != null && WallCarver.Carve(c, pos, 1.4f))
                {
                    sinceCut = 0f;
                    ZenFx.Puff(pos, new Color(0.5f, 0.47f, 0.45f, 1f), 6, 6f, 0.1f, 0.4f);
                }
            }
            if (body != null)
            {
                body.transform.position = pos;
                // A lit engine, not a sprite that just exists.
                body.transform.localScale = new Vector3(1f, 0.85f + 0.15f * Mathf.Abs(Mathf.Sin(age * 50f)), 1f);
            }
            if (UnityEngine.Random.value < 0.6f)
                ZenFx.Puff(pos + Vector2.up * 1.2f, new Color(1f, 0.6f, 0.25f, 0.8f), 1, 1.5f, 0.12f, 0.35f);
            // The visuals above run on every client, while the detonation checks below run only on
            // the owner's machine.
            if (owner == null || !ZenUtil.IsMine(owner)) return;

            // Touching an enemy sets it off.
            foreach (var e in ZenUtil.Enemies(owner, pos, 3f, false))
            {
                if (Vector2.Distance(pos, e.transform.position) <= ZenUtil.HitRadius(e) + 0.6f)
                {
                    OwnerBoom();
                    return;
                }
            }

            // Well below the locked target: detonate.
            if (target != null && pos.y < target.transform.position.y - 6f)
                OwnerBoom();
        }

        /// <summary>
        /// On the owner's machine this explodes locally and then broadcasts the blast. Elsewhere it
        /// only waits for the 5s cleanup, which is called every frame once Life has passed.
        /// </summary>
        void OwnerBoom()
        {
            if (owner == null || !ZenUtil.IsMine(owner))
            {
                // Not the owner's machine: never carve walls or deal damage as
                // an un-broadcast local action; only clean up once the fuse is
                // well past, the owner's copy sends the blast.
                if (age >= 5f) Kill();
                return;
            }
            Explode(pos, true);
            // The local Explode runs first and sets done, so the broadcast blast on this same
            // machine finds the missile finished and deals no damage twice.
            NetworkingManager.RPC(typeof(BunkerBuster), nameof(BunkerBuster.RPCA_Boom), owner.playerID, pos.x, pos.y);
        }

        internal void Explode(Vector2 at, bool dealDamage)
        {
            if (done) return;
            done = true;
            if (dealDamage && owner != null)
            {
                float amount = ZenUtil.BulletDamage(owner);
                // The query reaches 2 units past the blast radius because the test below subtracts
                // half the victim's hit radius, which can pull farther players back inside.
                foreach (var v in ZenUtil.Enemies(owner, at, BunkerBuster.BlastRadius + 2f, false))
                {
                    float dist = Vector2.Distance(at, v.transform.position) - ZenUtil.HitRadius(v) * 0.5f;
                    if (dist > BunkerBuster.BlastRadius) continue;
                    // Damage scales linearly with distance. For example, a reduced distance of
                    // 2.25 gives t = 0.5 and a multiplier of 1.175, applied to the owner's bullet
                    // damage.
                    float t = Mathf.Clamp01(dist / BunkerBuster.BlastRadius);
                    float dmg = Mathf.Lerp(BunkerBuster.CenterDamage, BunkerBuster.EdgeDamage, t);
                    ZenUtil.Damage(owner, v, amount * dmg, (Vector2)v.transform.position - at);
                }
            }
            // The short delay lets this frame finish. OnDestroy then removes the separate body
            // sprite.
            Destroy(gameObject, 0.05f);
        }

        /// <summary>
        /// Visuals and sound only; each client calls it from RPCA_Boom.
        /// </summary>
        internal static void BlastFx(Vector2 at)
        {
            ZenFx.Burst(at, new Color(1f, 0.75f, 0.3f, 0.85f), 0.5f, 9f * 1.1f, 0.35f);
            ZenFx.Burst(at, new Color(1f, 0.35f, 0.15f, 0.6f), 0.3f, 6.75f, 0.5f);
            ZenFx.Puff(at, new Color(0.35f, 0.32f, 0.3f, 0.9f), 16, 9f, 0.25f, 0.8f);
            ZenFx.Puff(at, new Color(1f, 0.8f, 0.4f, 1f), 12, 12f, 0.1f, 0.4f);
            ZenAudio.Play("Sfx_KameBlast.wav", 0.06f, 0.8f);
        }
    }
}
