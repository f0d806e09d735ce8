/*
 * Blocking summons a mosquito companion. The owning client's BayMosquito rolls a seed and
 * broadcasts a summon RPC, and each client builds a Mosquito registered by that seed. Each
 * Mosquito hovers near the nearest enemy and eats enemy bullets on every client, but only the
 * owner subtracts health and broadcasts the hurt, stun and die RPCs, which find the mosquito by
 * its seed. A shared reset event clears the cooldown and removes mosquitoes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    public class BayMosquito : StackingEffect
    {
        public const float Cooldown = 10f;
        public const float HpFrac = 0.2f;
        public const float StunTime = 1.5f;
        public const float StunRadius = 4f;
        public const int MaxAlive = 1;

        /// <summary>
        /// Holds the mosquitoes summoned for this player; entries can become destroyed objects and
        /// are pruned before counting.
        /// </summary>
        internal readonly List<Mosquito> alive = new List<Mosquito>();
        private Player player;
        private Block block;
        private float cd;

        private void Start()
        {
            player = GetComponentInParent<Player>();
            // Without a Player above it the effect cannot work, so it removes itself.
            if (player == null) { Destroy(gameObject); return; }
            block = player.data.block;
            block.BlockAction += OnBlock;
            ZenCleanup.OnReset += ResetCd;
        }

        private void OnDestroy()
        {
            if (block != null) block.BlockAction -= OnBlock;
            ZenCleanup.OnReset -= ResetCd;
            // Destroying the effect also removes its live mosquitoes on this client.
            foreach (var m in alive) if (m != null) Destroy(m.gameObject);
            alive.Clear();
        }

        private void ResetCd() => cd = 0;
        private void Update()
        {
            if (cd > 0) cd -= Time.deltaTime;
        }

        private void OnBlock(BlockTrigger.BlockTriggerType trigger)
        {
            // Only the client that owns the player starts a summon, so one block produces one RPC
            // rather than one per client.
            if (player == null || !ZenUtil.IsMine(player) || cd > 0 || !ZenUtil.IsActive(player)) return;
            alive.RemoveAll(m => m == null);
            // With MaxAlive at 1, blocking while a mosquito lives does nothing and does not spend
            // the cooldown.
            if (alive.Count >= MaxAlive) return;   // one at a time
            cd = Cooldown;
            Vector2 p = (Vector2)player.transform.position + Vector2.up * 1.6f;
            float hp = Mathf.Max(BayMosquito.Cooldown, player.data.maxHealth * BayMosquito.HpFrac);
            // The random seed serves as the mosquito's network ID and as its hover phase on every
            // client.
            NetworkingManager.RPC(typeof(BayMosquito), nameof(RPCA_Summon),
                player.playerID, p.x, p.y, hp, Random.Range(0, 100000));
        }

        [UnboundRPC]
        private static void RPCA_Summon(int id, float x, float y, float hp, int seed)
        {
            Player p = ZenUtil.GetPlayer(id);
            var c = StackingEffect.Live<BayMosquito>(p);
            if (c == null) return;
            c.alive.RemoveAll(m => m == null);
            // The oldest entries are destroyed until there is room, so a late or repeated summon
            // replaces a mosquito instead of going over the limit.
            while (c.alive.Count >= MaxAlive)
            {
                if (c.alive[0] != null) Destroy(c.alive[0].gameObject);
                c.alive.RemoveAt(0);
            }

            var go = new GameObject("Zen_BayMosquito");
            go.transform.SetParent(ZenSprites.Root, false);
            go.transform.position = new Vector2(x, y);
            var m = go.AddComponent<Mosquito>();
            m.Init(p, hp, seed);
            c.alive.Add(m);
            // A repeated seed overwrites the earlier entry in the map.
            Mosquito.byId[seed] = m;
            ZenFx.Burst(go.transform.position, new Color(0.7f, 0.85f, 1f, 0.6f), 0.4f, 2.6f, 0.25f);
            ZenAudio.Play("Sfx_Wiggle.wav", 0.07f, 1.8f);
        }

        [UnboundRPC]
        internal static void RPCA_Hurt(int seed, float hpLeftFrac)
        {
            // Only the displayed bar changes here; the real health is kept by the owner's copy.
            if (Mosquito.byId.TryGetValue(seed, out var m) && m != null) m.ShowHp(hpLeftFrac);
        }

        [UnboundRPC]
        internal static void RPCA_Die(int seed, float x, float y)
        {
            // The pop effects play at the sent position even if this client no longer has the
            // mosquito.
            if (Mosquito.byId.TryGetValue(seed, out var m) && m != null) Destroy(m.gameObject);
            Mosquito.byId.Remove(seed);
            Vector2 p = new Vector2(x, y);
            ZenFx.Burst(p, new Color(1f, 0.95f, 0.6f, 0.8f), 0.5f, 8f, 0.3f);
            ZenFx.Puff(p, new Color(0.4f, 0.36f, 0.45f, 0.9f), 14, 6f, 0.12f, 0.5f);
            ZenAudio.Play("Sfx_Pop.wav", 0.08f, 0.8f);
        }

        [UnboundRPC]
        internal static void RPCA_Stun(int victimId)
        {
            Player v = ZenUtil.GetPlayer(victimId);
            // Inactive or immune victims are skipped; the others get a 1.5 second stun and a
            // matching aura.
            if (v == null || !ZenUtil.IsActive(v) || Immunity.Blocks(v)) return;
            if (v.data.stunHandler != null) v.data.stunHandler.AddStun(StunTime);
            SpellAura.Give(v, SpellAura.Style.Stars, StunTime, new Color(1f, 0.9f, 0.4f, 1f));
        }
    }

    public class Mosquito : MonoBehaviour
    {
        public const float Size = 2.2f;
        public const float Speed = 9f;
        public const float Guard = 2.4f;   // stands a little off the enemy, between owner and target
        public const float EatRadius = 1.05f;

        /// <summary>
        /// Maps each seed to its mosquito on this client so the hurt and die RPCs can find it.
        /// </summary>
        internal static readonly Dictionary<int, Mosquito> byId = new Dictionary<int, Mosquito>();
        private Player owner;
        private float hp, maxHp;
        private float age, flap, buzzT;
        private int seed;
        private bool dead;
        private SpriteRenderer body, barBack, barFill;
        private Sprite f1, f2;
        private static Sprite bar;
        private float shownFrac = 1f;

        public void Init(Player o, float hp_, int seed_)
        {
            owner = o;
            hp = maxHp = hp_;
            seed = seed_;
            f1 = ZenSprites.Load("Spr_Mosquito1.png", Size);
            f2 = ZenSprites.Load("Spr_Mosquito2.png", Size);
            // The body and bar sprites are created at the mosquito's position and parented to it,
            // keeping their world placement.
            body = ZenSprites.MakeSprite("Zen_MosquitoBody", f1, transform.position, Color.white, 17);
            body.transform.SetParent(transform, true);
            barBack = ZenSprites.MakeSprite("Zen_MosquitoBarBg", Bar,
                transform.position, new Color(0f, 0f, 0f, 0.6f), 18);
            barFill = ZenSprites.MakeSprite("Zen_MosquitoBar", Bar,
                transform.position, new Color(0.4f, 0.95f, 0.5f, 1f), 19);
            barBack.transform.SetParent(transform, true);
            barFill.transform.SetParent(transform, true);
            ZenCleanup.OnReset += Kill;
        }

        private void Kill() { if (this != null) Destroy(gameObject); }

        private void OnDestroy()
        {
            ZenCleanup.OnReset -= Kill;
            // Removes the map entry only if it still points at this instance, so a newer mosquito
            // with the same seed stays registered.
            if (byId.TryGetValue(seed, out var m) && m == this) byId.Remove(seed);
        }

        internal void ShowHp(float f) => shownFrac = Mathf.Clamp01(f);

        private static Sprite Bar
        {
            get
            {
                // Built once and shared: a 4x4 white texture at 4 pixels per unit gives a 1x1 unit
                // sprite that is tinted and scaled into the bar.
                if (bar != null) return bar;
                var t = new Texture2D(4, 4) { filterMode = FilterMode.Point };
                var px = new Color[16];
                for (int i = 0; i < 16; i++) px[i] = Color.white;
                t.SetPixels(px);
                t.Apply();
                bar = Sprite.Create(t, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f), 4f);
                return bar;
            }
        }

        private Player Target(Vector2 from)
        {
            Player best = null;
            // Picks the closest active player on another team by squared distance and returns null
            // when there is none.
            float bd = float.MaxValue;
            foreach (var pl in PlayerManager.instance.players)
            {
                if (pl == null || pl.teamID == owner.teamID || !ZenUtil.IsActive(pl)) continue;
                float d = ((Vector2)pl.transform.position - from).sqrMagnitude;
                if (d < bd) { bd = d; best = pl; }
            }
            return best;
        }

        private void Update()
        {
            if (owner == null) { Destroy(gameObject); return; }
            float dt = Time.deltaTime;
            age += dt;
            Vector2 pos = transform.position;

            Player target = Target(pos);
            Vector2 want;
            if (target != null)
            {
                Vector2 tp = target.transform.position;
                Vector2 away = (Vector2)owner.transform.position - tp;
                // If the owner and the target overlap, straight up is used instead of a near-zero
                // direction.
                Vector2 dir = away.sqrMagnitude > 0.01f ? away.normalized : Vector2.up;
                // Example: a target at (0,0) and an owner at (10,0) give a goal of (2.4,0.4),
                // between the two and just off the target.
                want = tp + dir * Guard + Vector2.up * 0.4f;
            }
            else
            {
                want = (Vector2)owner.transform.position + Vector2.up * Size;
            }
            // Hovering: a sine per axis with per-mosquito phase plus a little noise.
            float ph = seed * 0.37f;
            // The x wobble swings 0.9 units at 3.1 rad/s and the y wobble 0.45 units at twice that
            // rate; Perlin noise adds up to about 0.4 either way.
            want += new Vector2(
                Mathf.Sin(age * 3.1f + ph) * 0.9f,
                Mathf.Sin(age * 6.2f + ph) * 0.45f);
            want += new Vector2(Mathf.PerlinNoise(age * 4f, ph) - 0.5f,
                                Mathf.PerlinNoise(ph, age * 4f) - 0.5f) * 0.8f;

            Vector2 step = want - pos;
            float cap = Speed * dt;
            // Movement is capped at Speed per second, for example 0.15 units per frame at 60
            // frames per second.
            if (step.magnitude > cap) step = step.normalized * cap;
            pos += step;
            transform.position = pos;

            flap += dt;
            // Each wing-frame swap needs more than 0.035 seconds of accumulated time, so at 60
            // frames per second it swaps every third frame.
            if (flap > 0.035f)
            {
                flap = 0f;
                body.sprite = body.sprite == f1 ? f2 : f1;
            }
            float face = target != null ? Mathf.Sign(((Vector2)target.transform.position).x - pos.x) : 1f;
            body.transform.position = pos + Vector2.up * Mathf.Sin(age * 20f) * 0.05f;
            body.transform.localScale = new Vector3(face == 0 ? 1f : face, 1f, 1f);

            barBack.transform.position = pos + new Vector2(0f, 1.21f);
            barBack.transform.localScale = new Vector3(1.4f, 0.14f, 1f);
            // The fill keeps its left edge on the background's: at half health it is 0.7 wide and
            // shifted 0.35 left, so both left edges sit 0.7 left of centre.
            barFill.transform.position = pos + new Vector2(-0.7f * (1f - shownFrac), 1.21f);
            barFill.transform.localScale = new Vector3(1.4f * shownFrac, 0.1f, 1f);

            buzzT -= dt;
            if (buzzT <= 0)
            {
                buzzT = Random.Range(1.2f, 2.2f);
                ZenAudio.Play("Sfx_Wiggle.wav", 0.025f, Random.Range(2.4f, 2.8f));
            }

            if (dead) return;
            // Clients show health changes; the owner applies them.
            float eaten = 0f;
            foreach (var hit in ZenUtil.Bullets())
            {
                if (hit == null || hit.ownPlayer == null || hit.ownPlayer.teamID == owner.teamID) continue;
                if (Vector2.Distance(hit.transform.position, pos) > EatRadius) continue;
                // Each bullet counts as at least 1 damage, and its root object is destroyed on
                // whichever client sees it in reach.
                eaten += Mathf.Max(1f, hit.damage * Mathf.Max(0.01f, hit.dealDamageMultiplierr));
                ZenFx.Puff(hit.transform.position, new Color(0.85f, 0.2f, 0.25f, 0.8f),
                    4, 3f, 0.08f, 0.25f);
                Destroy(hit.transform.root.gameObject);
            }
            if (eaten <= 0f) return;
            if (!ZenUtil.IsMine(owner)) return;
            hp -= eaten;
            if (hp > 0f)
            {
                // Health is sent as a fraction: 5 eaten from 20 leaves 15, which is sent as 0.75.
                NetworkingManager.RPC(typeof(BayMosquito), nameof(BayMosquito.RPCA_Hurt), seed, hp / maxHp);
                return;
            }

            // Marking it dead first stops this mosquito from dying again on later frames before
            // the die RPC arrives.
            dead = true;
            foreach (var pl in PlayerManager.instance.players)
            {
                if (pl == null || pl.teamID == owner.teamID || !ZenUtil.IsActive(pl)) continue;
                // An enemy is in range within 4 units plus half its hit radius.
                if (Vector2.Distance(pl.transform.position, pos) <= BayMosquito.StunRadius + ZenUtil.HitRadius(pl) * 0.5f)
                    NetworkingManager.RPC(typeof(BayMosquito), nameof(BayMosquito.RPCA_Stun), pl.playerID);
            }
            NetworkingManager.RPC(typeof(BayMosquito), nameof(BayMosquito.RPCA_Die), seed, pos.x, pos.y);
        }
    }
}
