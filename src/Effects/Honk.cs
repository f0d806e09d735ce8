/*
 * When the owner blocks, a goose head is shown above them on every client, and each enemy within
 * Radius takes a quarter of the owner's bullet damage and is shoved away. Targeting and damage run
 * only in OnBlockOwner on the owner's client; the visuals and the shove go to all clients through
 * the two static RPCs, which look players up by id. The goose RPC is sent before the enemy loop.
 * GnomePop then animates the spawned sprite and destroys it after 1.6 seconds.
 */
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;
using Object = UnityEngine.Object;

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

        // The owner picks who gets hit, so damage runs there; the gnome pop and the slam
        // are sent to everyone.
        protected override bool OnBlockOwner()
        {
            NetworkingManager.RPC(typeof(Honk), nameof(RPCA_Goose), player.playerID);
            // Damage is applied here on the owner's client only, while the matching shove is sent
            // by RPC for each enemy.
            foreach (Player enemy in ZenUtil.Enemies(player, player.transform.position, Radius))
            {
                Vector2 away = ZenUtil.NearestBorderDirection(enemy.transform.position);
                ZenUtil.Damage(player, enemy, ZenUtil.BulletDamage(player) * DamageFactor, away);
                // The doubling scales the sent vector, so an away of (1,0) with 2 stacks sends dx
                // 2 and RPCA_Slam shoves with (600, 0) instead of (300, 0).
                float straight = Stacks >= 2 ? 2f : 1f; // 2+ stacks: the slam is twice as strong
                NetworkingManager.RPC(typeof(Honk), nameof(RPCA_Slam), enemy.playerID,
                    away.x * straight, away.y * straight);
            }
            return true;
        }

        // A gnome head pops in above the owner's head and wobbles out.
        [UnboundRPC]
        private static void RPCA_Goose(int ownerId)
        {
            Player owner = ZenUtil.GetPlayer(ownerId);
            // An id that does not resolve on this client skips the whole effect.
            if (owner == null)
            {
                return;
            }
            // The sprite is placed 3.15 units above the owner; GnomePop then moves it between 0.4
            // below and 0.15 above this point.
            Vector3 anchor = owner.transform.position + Vector3.up * 3.15f;
            Component gnome = ZenSprites.MakeSprite(
                "Zen_Goose", ZenSprites.Load("Spr_Goose.png", GooseSize), anchor, Color.white, order: 16);
            gnome.gameObject.AddComponent<GnomePop>();
            ZenFx.Burst(owner.transform.position, new Color(1f, 0.55f, 0.1f, 0.55f), 0.5f, 14f, 0.35f);
            ZenFx.Burst(owner.transform.position, new Color(1f, 1f, 1f, 0.4f), 0.3f, 9.8f, DamageFactor);
        }

        [UnboundRPC]
        private static void RPCA_Slam(int victimId, float dx, float dy)
        {
            Player victim = ZenUtil.GetPlayer(victimId);
            if (victim == null)
            {
                return;
            }
            ZenUtil.Shove(victim, new Vector2(dx, dy) * SlamSpeed);
            ZenFx.Puff(victim.transform.position, HonkOrange, 8, 6f, 0.2f, 0.4f);
        }
    }

    // The gnome above the owner's head pops in from nothing and wobbles away.
    public class GnomePop : MonoBehaviour
    {
        private float age;
        private Vector3 basePos;
        private SpriteRenderer sr;

        private void Start()
        {
            // Start captures the spawn point as the anchor for every later offset.
            basePos = transform.position;
            sr = GetComponent<SpriteRenderer>();
        }

        private void Update()
        {
            age += Time.deltaTime;
            // pop rises from 0 to 1 over the first 0.15s, holds at 1 until 1.3s, then falls to 0
            // by 1.6s; at age 1.45 it is 1 - 0.15/0.3 = 0.5.
            float pop = age < 0.15f ? age / 0.15f : (age > 1.3f ? Mathf.Clamp01(1f - (age - 1.3f) / 0.3f) : 1f);
            transform.position = basePos + Vector3.up * (0.55f * pop - 0.4f);
            transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Sin(age * 18f) * 8f);
            if (sr != null)
            {
                // Alpha is pop doubled and clamped, so the sprite stays fully opaque while pop is
                // at least 0.5 and fades only at the very start and end.
                sr.color = new Color(1f, 1f, 1f, Mathf.Clamp01(pop * 2f));
            }
            if (age > 1.6f)
            {
                Destroy(gameObject);
            }
        }
    }
}
