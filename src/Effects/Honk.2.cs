/*
 * Makes a honking goose appear above the player when they block and launches nearby enemies toward
 * the arena edge. OnBlockOwner sends one RPC to show the goose and effects on every client. For
 * each enemy within Radius it then deals a small hit and sends a slam RPC that sets that enemy's
 * velocity. GnomePop gives the goose sprite a short rise, wobble and fade before it destroys
 * itself.
 */
using HarmonyLib;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    public class Honk : BlockAbility
    {
        public const float CooldownSeconds = 6f;
        public const float Radius = 7f;
        public const float SlamSpeed = 300f;
        public const float DamageFactor = 0.25f;
        public const float GooseSize = 3.9f;

        internal static readonly Color HonkOrange = new Color(1f, 0.55f, 0.1f, 1f);

        protected override float BaseCooldown => CooldownSeconds;
        protected override Color PipColor => HonkOrange;

        protected override bool OnBlockOwner()
        {
            // The goose is shown even when no enemy is in range, and the method always accepts the
            // block.
            NetworkingManager.RPC(typeof(Honk), nameof(RPCA_Goose), player.playerID);

            foreach (Player p in ZenUtil.Enemies(player, player.transform.position, Radius, false))
            {
                // The damage and the slam both use the direction toward the arena border closest
                // to the enemy.
                Vector2 dir = ZenUtil.NearestBorderDirection(p.transform.position);
                ZenUtil.Damage(player, p, ZenUtil.BulletDamage(player) * DamageFactor, dir);
                // At two or more stacks the direction is doubled before sending, so the slam speed
                // is 600 instead of 300.
                float scale = Stacks >= 2 ? 2f : 1f;
                NetworkingManager.RPC(typeof(Honk), nameof(RPCA_Slam), p.playerID,
                                      dir.x * scale, dir.y * scale);
            }
            return true;
        }

        [UnboundRPC]
        private static void RPCA_Goose(int ownerId)
        {
            Player owner = ZenUtil.GetPlayer(ownerId);
            if (owner == null) return;
            Vector3 top = owner.transform.position + Vector3.up * 3.15f;
            SpriteRenderer g = ZenSprites.MakeSprite("Zen_Goose",
                ZenSprites.Load("Spr_Goose.png", GooseSize), top, Color.white, 16);
            g.gameObject.AddComponent<GnomePop>();
            ZenFx.Burst(owner.transform.position, new Color(1f, 0.55f, 0.1f, 0.55f), 0.5f, 14f, 0.35f);
            ZenFx.Burst(owner.transform.position, new Color(1f, 1f, 1f, 0.4f), 0.3f, Radius * 1.4f, 0.25f);
        }

        [UnboundRPC]
        private static void RPCA_Slam(int victimId, float dx, float dy)
        {
            Player victim = ZenUtil.GetPlayer(victimId);
            if (victim == null) return;
            // The velocity is replaced, not added to, so any motion the victim had is discarded.
            ZenUtil.SetVelocity(victim, new Vector2(dx, dy) * SlamSpeed);
            ZenFx.Puff(victim.transform.position, HonkOrange, 8, 6f, 0.2f, 0.4f);
        }
    }

    public class GnomePop : MonoBehaviour
    {
        private float age;
        private Vector3 basePos;
        private SpriteRenderer sr;

        /// <summary>
        /// Start records the spawn position, so the rise and fall offsets are measured from where
        /// the sprite was created.
        /// </summary>
        private void Start()
        {
            basePos = transform.position;
            sr = GetComponent<SpriteRenderer>();
        }

        private void Update()
        {
            age += Time.deltaTime;
            // rise climbs from 0 to 1 over the first 0.15 s, holds at 1 until 1.3 s, then falls
            // back to 0 by 1.6 s.
            float rise = age < 0.15f ? age / 0.15f : age > 1.3f ? Mathf.Clamp01(1f - (age - 1.3f) / 0.3f) : 1f;
            // The sprite moves from 0.4 below its spawn point to 0.15 above it at full rise.
            transform.position = basePos + Vector3.up * (0.55f * rise - 0.4f);
            transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Sin(age * 18f) * 8f);
            // The sprite is fully opaque once rise reaches 0.5, so it fades in and out faster than
            // it moves.
            if (sr != null) sr.color = new Color(1f, 1f, 1f, Mathf.Clamp01(rise * 2f));
            // It is destroyed at 1.6 s, the moment rise returns to 0.
            if (age > 1.6f) Destroy(gameObject);
        }
    }
}
