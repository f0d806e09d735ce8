/*
 * Drops a piano from above onto an enemy as a block ability. OnBlockOwner takes the first enemy
 * returned, finds ground under it, and sends the landing point, size and damage by RPC. Every
 * client then spawns a piano with a PianoDrop that animates the fall and a growing shadow. Only
 * the owner's copy deals damage on landing, and it calls Flatten to send a knock-and-stun RPC to
 * each player it hits.
 */
using HarmonyLib;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    public class FallingPiano : BlockAbility
    {
        public const float CooldownSeconds = 10f;
        /// <summary>
        /// This range is large enough that any enemy returned by ZenUtil.Enemies qualifies.
        /// </summary>
        public const float Range = 9999f;
        public const float FallTime = 0.8f;
        public const float DropHeight = 20f;
        public const float HitHalfWidth = 3.4f;
        public const float DamageFactor = 1.5f;
        public const float StunSeconds = 0.7f;
        public const float WhackSpeed = 35f;

        protected override float BaseCooldown => CooldownSeconds;
        protected override Color PipColor => new Color(0.6f, 0.6f, 0.65f, 1f);

        protected override bool OnBlockOwner()
        {
            Player target = null;
            // The loop takes the first enemy in the returned order and stops.
            foreach (Player p in ZenUtil.Enemies(player, player.transform.position, Range, false))
            { target = p; break; }
            if (target == null) return false;

            Vector2 land = ZenUtil.GroundBelow((Vector2)target.transform.position + Vector2.down * 0.5f, 12f);
            // At two or more stacks the piano is drawn twice as large, hits twice as wide and
            // high, and deals twice the damage.
            float scale = Stacks >= 2 ? 2f : 1f;
            // With a bullet damage of 50 and one stack this gives 50 * 1.5 * 1 = 75.
            float dmg = ZenUtil.BulletDamage(player) * DamageFactor * scale;

            NetworkingManager.RPC(typeof(FallingPiano), nameof(RPCA_Drop),
                player.playerID, land.x, land.y, scale, dmg);
            return true;
        }

        [UnboundRPC]
        private static void RPCA_Drop(int ownerId, float x, float y, float scale, float dmg)
        {
            Player owner = ZenUtil.GetPlayer(ownerId);
            if (owner == null) return;
            SpriteRenderer g = ZenSprites.MakeSprite("Zen_Piano",
                ZenSprites.Load("Spr_Piano.png", 5.2f), new Vector3(x, y + DropHeight, 0f), Color.white, 16);
            g.transform.localScale = Vector3.one * scale;
            g.gameObject.AddComponent<PianoDrop>().Init(owner, new Vector2(x, y), scale, dmg);
        }

        [UnboundRPC]
        private static void RPCA_Flatten(int victimId, float side)
        {
            Player victim = ZenUtil.GetPlayer(victimId);
            if (victim == null) return;
            // The velocity points sideways away from the piano's centre (side is +1 or -1) and
            // also downward.
            ZenUtil.SetVelocity(victim, new Vector2(side * WhackSpeed, -17.5f));
            if (victim.data.stunHandler != null)
                victim.data.stunHandler.AddStun(StunSeconds);
            ZenFx.Burst(victim.transform.position, new Color(1f, 1f, 1f, StunSeconds), 0.4f, 3f, 0.25f);
        }

        internal static void Flatten(Player victim, float side)
        {
            NetworkingManager.RPC(typeof(FallingPiano), nameof(RPCA_Flatten), victim.playerID, side);
        }
    }

    public class PianoDrop : MonoBehaviour
    {
        /// <summary>
        /// If the owner leaves or becomes inactive, the piano removes itself on its next Update.
        /// </summary>
        private Player owner;
        private Vector2 spot;
        private SpriteRenderer shadow;
        private float age;
        private bool landed;
        private float scale = 1f;
        private float damage;

        /// <summary>
        /// This must be called right after AddComponent. Update reads spot, scale and shadow, and
        /// the landing code reads damage.
        /// </summary>
        public void Init(Player o, Vector2 landing, float pianoScale, float dmg)
        {
            owner = o;
            scale = pianoScale;
            damage = dmg;
            spot = landing;
            shadow = ZenSprites.MakeSprite("Zen_PianoShadow", ZenSprites.Circle, landing,
                                           new Color(0f, 0f, 0f, 0.1f), 7);
            shadow.transform.localScale = new Vector3(0.4f, 0.12f, 1f);
        }

        /// <summary>
        /// If the piano is destroyed before landing, its shadow is destroyed along with it.
        /// </summary>
        private void OnDestroy()
        {
            if (shadow != null) Destroy(shadow.gameObject);
        }

        private void Update()
        {
            if (owner == null || !ZenUtil.IsActive(owner))
            {
                Destroy(gameObject);
                return;
            }

            age += Time.deltaTime;
            // t runs from 0 at spawn to 1 after FallTime, and stays clamped at 1 afterward.
            float t = Mathf.Clamp01(age / FallingPiano.FallTime);

            if (!landed)
            {
                // The height falls as 1 - t², so the piano speeds up: at t = 0.5 it is still 15 of
                // the 20 units up, plus a 2.2 * scale offset above the landing point.
                gameObject.transform.position = new Vector3(spot.x, spot.y + 2.2f * scale + FallingPiano.DropHeight * (1f - t * t), 0f);
                // The shadow widens toward the full hit width (6.8 at scale 1) and darkens as the
                // piano nears the ground.
                shadow.transform.localScale = new Vector3(Mathf.Lerp(0.4f, 2f * FallingPiano.HitHalfWidth * scale, t), Mathf.Lerp(0.12f, 0.45f, t), 1f);
                shadow.color = new Color(0f, 0f, 0f, Mathf.Lerp(0.1f, 0.6f, t));
                if (t >= 1f) Land();
                return;
            }

            // fade out after landing
            float a = 1f - Mathf.Clamp01((age - FallingPiano.FallTime - 0.8f) / 0.4f);
            gameObject.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, a);
            // The shadow is removed on the first frame after landing.
            if (shadow != null) Destroy(shadow.gameObject);
            if (a <= 0f) Destroy(gameObject);
        }

        private void Land()
        {
            landed = true;
            ZenFx.Puff(spot, new Color(0.8f, 0.75f, 0.7f), 12, 7f, 0.25f, 0.6f);

            // Every client shows the dust puff, but only the owner's client applies damage, so
            // each hit is counted once.
            if (owner == null || !ZenUtil.IsMine(owner)) return;
            float halfWidth = FallingPiano.HitHalfWidth * scale;
            // The search radius of halfWidth + 3 only pre-filters candidates; the rectangular
            // checks below decide the actual hit.
            foreach (Player p in ZenUtil.Enemies(owner, spot, halfWidth + 3f, false))
            {
                Vector2 rel = (Vector2)p.transform.position - spot;
                // A player is hit if their centre lies within halfWidth plus half their hit radius
                // horizontally, and from 0.5 below the landing point up to 5 * scale above it.
                if (Mathf.Abs(rel.x) > halfWidth + ZenUtil.HitRadius(p) * 0.5f) continue;
                if (rel.y < -0.5f || rel.y > 5f * scale) continue;
                ZenUtil.Damage(owner, p, damage, Vector2.down);
                // The push direction comes from which side of the centre the victim stands on; a
                // player exactly at the centre is pushed right.
                FallingPiano.Flatten(p, rel.x >= 0f ? 1f : -1f);
            }
        }
    }
}
