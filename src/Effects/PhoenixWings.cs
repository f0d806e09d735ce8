using System;
using System.Collections.Generic;
using HarmonyLib;
using ModdingUtils.Extensions;
using ModdingUtils.RoundsEffects;
using UnityEngine;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Holding jump in the air past the hang window flaps me upward, the wings
    // beat with it, and while an enemy is near or below me I leave a trail of
    // fire that burns whoever touches it.
    public class PhoenixWings : StackingEffect
    {
        public const float FlapEvery = 0.03f;
        public const float FlapPower = 0.11f;
        public const float Lift = 0.18f;
        public const float NearRange = 5f;
        public const float BelowWidth = 4f;
        public const float TrailLife = 1.6f;
        public const float TrailEvery = 0.06f;
        public const float BurnRadius = 0.9f;
        public const float BurnEvery = 0.30f;
        public const float BurnFrac = 0.12f;
        internal static readonly Color Fire = new Color(1f, 0.55f, 0.18f, 1f);

        // Who is flying right now, on every machine, so the wings and the
        // trail of every player follow their flight.
        internal static readonly HashSet<int> flying = new HashSet<int>();

        readonly List<Vector3> trail = new List<Vector3>();      // x,y of a burn step, z = when
        readonly Dictionary<int, float> burnReady = new Dictionary<int, float>();
        Player player;
        Transform[] wing;
        SpriteRenderer[] wingSr;
        float air;
        float flap;
        float drop;
        bool mineFlying;

        void Start()
        {
            player = GetComponentInParent<Player>();
            // ResetAll joins the shared reset event; OnDestroy leaves it so a destroyed component
            // is not called.
            ZenCleanup.OnReset += ResetAll;
        }

        void OnDestroy()
        {
            ZenCleanup.OnReset -= ResetAll;
            Kill();
            if (player != null) flying.Remove(player.playerID);
        }

        /// <summary>
        /// Clearing mineFlying makes the next flight start send its RPC again.
        /// </summary>
        void ResetAll() { trail.Clear(); if (player != null) flying.Remove(player.playerID); mineFlying = false; }

        void Kill()
        {
            if (wing == null) return;
            foreach (Transform w in wing) if (w != null) Destroy(w.gameObject);
            wing = null;
        }

        // Two wings from the wing sprite, one each side, the right one mirrored.
        void MakeWings()
        {
            wing = new Transform[2];
            wingSr = new SpriteRenderer[2];
            Sprite s = ZenSprites.Load("Spr_PhoenixWing.png", 2.4f);
            for (int i = 0; i < 2; i++)
            {
                GameObject root = new GameObject("Zen_PhoenixWing");
                root.transform.SetParent(ZenSprites.Root, false);
                SpriteRenderer sr = ZenSprites.MakeSprite("Zen_PhoenixWingArt", s,
                    Vector3.zero, Color.white, -1);
                sr.transform.SetParent(root.transform, false);
                sr.flipX = (i == 1);                              // the art is a left wing
                sr.transform.localPosition = new Vector3(i == 0 ? -0.96f : 0.96f, 0.54f, 0f);
                wing[i] = root.transform;
                wingSr[i] = sr;
            }
            PutBehindPlayer();
        }

        // The wings sit just under the player's lowest-sorted renderer, so the
        // body covers where they join it.
        void PutBehindPlayer()
        {
            if (wingSr == null || player == null) return;
            Renderer lowest = null;
            // Starting at int.MaxValue makes any renderer's layer win the first comparison.
            int lowestLayer = int.MaxValue;
            foreach (Renderer r in player.GetComponentsInChildren<Renderer>(true))
            {
                if (r == null || r is TrailRenderer) continue;
                // The layer value gives draw order, which the raw ID does not, so values are
                // compared.
                int l = SortingLayer.GetLayerValueFromID(r.sortingLayerID);
                if (lowest == null || l < lowestLayer || (l == lowestLayer && r.sortingOrder < lowest.sortingOrder))
                { lowest = r; lowestLayer = l; }
            }
            if (lowest == null) return;
            foreach (SpriteRenderer s in wingSr)
                if (s != null) { s.sortingLayerID = lowest.sortingLayerID; s.sortingOrder = lowest.sortingOrder - 1; }
        }

        void Update()
        {
            // Fly does its own checks, so it runs ahead of the early returns below.
            Fly();
            if (Retired || player == null) { Kill(); return; }
            // An inactive player loses wings and trail; the wings are rebuilt on the next active
            // frame.
            if (!ZenUtil.IsActive(player)) { Kill(); trail.Clear(); return; }
            if (wing == null) MakeWings();

            bool soaring = flying.Contains(player.playerID);
            // A 0.7 floor keeps the wings visible on small players.
            float scale = Mathf.Max(0.7f, player.transform.localScale.x);
            // Glide is a slow feathering; a flap is a hard wing-beat.
            flap += Time.deltaTime * (soaring ? 16f : 2.5f);
            // A flap swings ±35 degrees; a glide rests at -10 degrees and sways ±4.
            float beat = soaring ? Mathf.Sin(flap) * 35f : -10f + Mathf.Sin(flap) * 4f;
            Vector2 me = player.transform.position;
            for (int i = 0; i < 2; i++)
            {
                if (wing[i] == null) continue;
                float side = i == 0 ? -1f : 1f;
                wing[i].position = me + new Vector2(side * 0.35f * scale, 0.25f * scale);
                wing[i].localScale = Vector3.one * scale;
                // The -side factor mirrors the angle so both wings beat together.
                wing[i].rotation = Quaternion.Euler(0f, 0f, -side * beat);
            }

            float now = Time.time;
            if (soaring)
            {
                // Every machine drops steps from the shared flying set, one every 0.06 s, 0.95 ×
                // scale below the body.
                drop -= Time.deltaTime;
                if (drop <= 0f)
                {
                    drop = TrailEvery;
                    if (PreyBelow(me)) trail.Add(new Vector3(me.x, me.y - 0.95f * scale, now));
                }
            }
            // Steps live 1.6 s, so a continuous trail holds about 27 of them.
            trail.RemoveAll(t => now - t.z > TrailLife);

            // Live trail steps give off sparks on every machine; only the
            // owner deals the burn.
            for (int i = 0; i < trail.Count; i++)
            {
                // Each step sparks on about 22% of frames.
                if (UnityEngine.Random.value > 0.22f) continue;
                if (now - trail[i].z < BurnFrac) continue;
                Vector2 p = (Vector2)trail[i] + UnityEngine.Random.insideUnitCircle * 0.25f;
                // Fade runs from 1 at birth to 0 at TrailLife, scaling the spark size by 0.5 to
                // 1.5.
                float fade = 1f - (now - trail[i].z) / TrailLife;
                ZenFx.Puff(p, UnityEngine.Random.value < 0.5f ? Fire : new Color(1f, 0.85f, 0.35f, 1f),
                    1, 1.4f, UnityEngine.Random.Range(0.08f, 0.16f) * (0.5f + fade), 0.35f);
            }
            // Only the owner's machine deals the burn.
            if (!ZenUtil.IsMine(player) || trail.Count == 0) return;
            foreach (Player q in ZenUtil.Enemies(player, me, 60f, false))
            {
                float ready;
                // Each enemy can be burned at most once every 0.3 s.
                if (burnReady.TryGetValue(q.playerID, out ready) && now < ready) continue;
                Vector2 c = (Vector2)q.transform.position;
                // Adding the enemy's hit radius lets any part of the body touch the fire. Squared
                // distances avoid a square root.
                float r = BurnRadius + ZenUtil.HitRadius(q);
                bool burning = false;
                foreach (Vector3 t in trail)
                    if (((Vector2)t - c).sqrMagnitude < r * r) { burning = true; break; }
                if (!burning) continue;
                burnReady[q.playerID] = now + BurnEvery;
                // Each tick deals 12% of the owner's bullet damage, e.g. 55 gives 6.6.
                ZenUtil.Damage(player, q, ZenUtil.BulletDamage(player) * BurnFrac, Vector2.up);
            }
        }

        // The flight itself, on the owner's machine. Holding jump in the air
        // past the hang window repeats a small jump, and the change of state
        // is sent to everyone.
        void Fly()
        {
            if (Retired || player == null || !ZenUtil.IsMine(player) || !ZenUtil.IsActive(player)) return;
            CharacterData d = player.data;
            // Air time restarts whenever the player touches the ground.
            if (d.isGrounded) air = 0f; else air += Time.deltaTime;
            // Jump counts as held from either the action binding or the raw input.
            bool held = d.playerActions != null && d.playerActions.Jump != null && d.playerActions.Jump.IsPressed ||
                d.input != null && d.input.jumpIsPressed;
            // Flight needs 0.18 s of air time first, so an ordinary jump tap never flaps.
            bool fly = !d.isGrounded && air > Lift && held;
            // No flapping near the top of the screen.
            Vector2 lo, hi;
            if (fly && ZenUtil.ScreenBounds(out lo, out hi) && player.transform.position.y > hi.y - 2.5f) fly = false;
            // While flying, a 0.11-power jump repeats whenever at least 0.03 s have passed since
            // the last jump.
            if (fly && d.sinceJump >= FlapEvery && d.jump != null)
            {
                try { d.jump.Jump(true, FlapPower); } catch { }
            }
            // The state goes out only when it changes, not every frame.
            if (fly != mineFlying)
            {
                mineFlying = fly;
                NetworkingManager.RPC(typeof(PhoenixWings), "RPCA_Fly", player.playerID, fly);
            }
        }

        // Fire is only left while an enemy is close to me or below me.
        bool PreyBelow(Vector2 me)
        {
            // The 200-unit search only narrows the candidates; the tests below decide.
            foreach (Player q in ZenUtil.Enemies(player, me, NearRange * 40f, false))
            {
                Vector2 p = (Vector2)q.transform.position;
                // Any enemy within 5 units counts.
                if ((p - me).sqrMagnitude < NearRange * NearRange) return true;
                // So does any enemy lower down within 4 units sideways.
                if (p.y < me.y && Mathf.Abs(p.x - me.x) < BelowWidth) return true;
            }
            return false;
        }

        [UnboundRPC] static void RPCA_Fly(int id, bool on)
        {
            // This runs on every machine, keeping each copy of the flying set in step.
            if (on) flying.Add(id); else flying.Remove(id);
            Player p = ZenUtil.GetPlayer(id);
            // A puff of sparks at take-off.
            if (on && p != null) ZenFx.Puff(p.transform.position, Fire, 5, 3f, 0.10f, BurnEvery);
        }
    }
}
