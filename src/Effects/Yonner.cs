/*
 * Colours bullets and block sweeps from a shared palette of fifteen colours. YonnerPalette.NextFor
 * chooses a colour index per shot from a per-player shot counter, avoiding the index used for that
 * player's previous shot. YonnerRound applies that colour to the bullet's trails, sprites and hit
 * colour during its first tenth of a second. Yonner picks a random colour on block and broadcasts
 * an RPC, so every client creates a Lightsaber for the owner.
 */
using System;
using Photon.Pun;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;
namespace EvtaLix.Effects
{
    public static class YonnerPalette
    {
        /// <summary>
        /// Indexed by NextFor results and by the colour index sent in RPCA_Sweep.
        /// </summary>
        internal static readonly Color[] Colors = {
            new Color(1f, 1f, 1f),
            new Color(1f, 0.08f, 0.08f),
            new Color(0.75f, 0.05f, 0.20f),
            new Color(1f, 0.35f, 0.20f),
            new Color(0.95f, 0.25f, 0.45f),
            new Color(0.05f, 0.15f, 0.75f),
            new Color(0.15f, 0.40f, 1f),
            new Color(0.35f, 0.75f, 1f),
            new Color(0.10f, 0.90f, 1f),
            new Color(0.80f, 0.60f, 1f),
            new Color(0.40f, 0.05f, 0.60f),
            new Color(1f, 0.92f, 0.05f),
            new Color(1f, 0.35f, 0.75f),
            new Color(0.05f, 0.75f, 0.20f),
            new Color(0.65f, 1f, 0.05f),
        };
        /// <summary>
        /// Both dictionaries are keyed by playerID and grow for each player that shoots: one counts
        /// shots, the other remembers the last index returned.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<int, int> shots = new System.Collections.Generic.Dictionary<int, int>();
        private static readonly System.Collections.Generic.Dictionary<int, int> last = new System.Collections.Generic.Dictionary<int, int>();
        internal static int NextFor(Player p)
        {
            int count;
            shots.TryGetValue(p.playerID, out count);
            shots[p.playerID] = count + 1;
            // Mixes the shot count with the player's ID. For example, playerID 1's first shot
            // gives 104729 % 15 = 14.
            int i = (int)(((uint)(count * 7919 + p.playerID * 104729) ^ (uint)(count >> 2) * 31u) % (uint)Colors.Length);
            int was;
            if (last.TryGetValue(p.playerID, out was) && was == i)
                i = (i + 1 + (count % (Colors.Length - 1))) % Colors.Length;
            if (i == was && last.ContainsKey(p.playerID))
                i = (i + 1) % Colors.Length;
            last[p.playerID] = i;
            return i;
        }
    }
    public class YonnerRound : BulletMod
    {
        public const float Tracer = 0.12f;
        private Color color;

        protected override void OnBulletStart()
        {
            color = YonnerPalette.Colors[YonnerPalette.NextFor(shooter)];
            Paint();
        }

        protected override void OnBulletUpdate()
        {
            // Repaints during the bullet's first 0.1 s so the colour holds even if other code sets
            // it.
            if (age < 0.1f) Paint();
        }

        private void Paint()
        {
            foreach (TrailRenderer trail in bullet.GetComponentsInChildren<TrailRenderer>(true))
            {
                trail.startColor = color;
                trail.endColor = new Color(color.r, color.g, color.b, 0.15f);
                if (trail.time < Tracer) trail.time = Tracer;
            }
            foreach (SpriteRenderer sr in bullet.GetComponentsInChildren<SpriteRenderer>(true))
            {
                // Skips sprites whose names begin with "Zen_", which is the naming used for
                // ZenSprites-made sprites. Alpha is kept.
                if (sr.name.StartsWith("Zen_")) continue;
                sr.color = new Color(color.r, color.g, color.b, sr.color.a);
            }
            ProjectileHit hit = bullet.GetComponentInChildren<ProjectileHit>();
            // Sets the ProjectileHit field projectileColor through Harmony's Traverse reflection.
            if (hit != null) HarmonyLib.Traverse.Create(hit).Field("projectileColor").SetValue(color);
        }
    }
    public class Yonner : BlockAbility
    {
        public const float Length = 3.4f;
        public const float SweepTime = 0.32f;
        public const float TrailTime = 0.09f;
        public const float Damage = 50f;

        protected override float BaseCooldown { get { return 0f; } }

        protected override bool OnBlockOwner()
        {
            Vector2 dir = ZenUtil.AimDirection(player);
            float aim = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            // Aiming right gives a spin of -1, and aiming left gives +1.
            float spin = dir.x >= 0f ? -1f : 1f;
            int col = UnityEngine.Random.Range(0, YonnerPalette.Colors.Length);
            NetworkingManager.RPC(typeof(Yonner), "RPCA_Sweep", player.playerID, aim, spin, col);
            return false;
        }

        [UnboundRPC]
        private static void RPCA_Sweep(int ownerId, float start, float spin, int col)
        {
            Player owner = ZenUtil.GetPlayer(ownerId);
            if (owner == null) return;
            GameObject go = new GameObject("Zen_Saber");
            go.transform.SetParent(ZenSprites.Root, false);
            // The received colour index is clamped into the palette's range before use.
            go.AddComponent<Lightsaber>().Init(owner, start, spin, YonnerPalette.Colors[Mathf.Clamp(col, 0, YonnerPalette.Colors.Length - 1)]);
            ZenAudio.Play("Sfx_Saber.wav", 0.14f, UnityEngine.Random.Range(0.95f, 1.08f));
        }
    }
}
