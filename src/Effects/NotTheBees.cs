/*
 * On block, the owner's instance works out a bee count from its stacks and broadcasts it with its
 * player id. Every client then spawns that many bee sprites, spaced evenly on a small ring around
 * the owner, and hands each one the owner, its index and its renderer. Stings travel the same way:
 * StingFx sends the victim's id, and each client plays a yellow puff and adds stun.
 */
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// NOT THE BEES: a swarm of six bees flies out from the player, each stinging enemies it reaches
    /// (small damage + stun). 8s cooldown; every extra stack adds four more bees.
    /// </summary>
    public class NotTheBees : BlockAbility
    {
        public const float CooldownSeconds = 8f;
        public const int BeeCount = 6;
        public const int BeesPerExtraCopy = 4;
        public const float Lifetime = 5f;
        public const float BeeSpeed = 9f;
        public const float StingDamageFactor = 0.15f;
        public const float StingStun = 0.25f;
        public const float StingCooldown = 0.6f;
        public const float SeekRange = 25f;

        protected override float BaseCooldown => CooldownSeconds;
        protected override Color PipColor => new Color(1f, 0.85f, 0.1f);

        protected override bool OnBlockOwner()
        {
            // Two stacks give 6 + 4 = 10 bees. Zero or one stack gives the base 6, because the
            // extra count is clamped at zero.
            int count = BeeCount + BeesPerExtraCopy * Mathf.Max(0, Stacks - 1);
            NetworkingManager.RPC(typeof(NotTheBees), nameof(RPCA_Swarm), player.playerID, count);
            return true;
        }

        [UnboundRPC]
        private static void RPCA_Swarm(int ownerId, int count)
        {
            Player owner = ZenUtil.GetPlayer(ownerId);
            // If a client can't resolve the owner id, it spawns no swarm at all.
            if (owner == null) return;

            Sprite sprite = ZenSprites.Load("Spr_Bee.png", 0.9f);
            for (int i = 0; i < count; i++)
            {
                // The bees are spread evenly around the ring: with 6 bees each sits π/3 rad (60°)
                // from the next, and the first starts at angle zero, to the owner's right.
                float angle = i * Mathf.PI * 2f / count;
                // spawned in a tight ring around the player
                Vector3 pos = owner.transform.position + new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * 0.8f;
                SpriteRenderer sr = ZenSprites.MakeSprite("Zen_Bee", sprite, pos, Color.white, 15);
                sr.gameObject.AddComponent<Bee>().Init(owner, i, sr);
            }
        }

        [UnboundRPC]
        private static void RPCA_StingFx(int victimId)
        {
            Player victim = ZenUtil.GetPlayer(victimId);
            if (victim == null) return;
            ZenFx.Puff(victim.transform.position, new Color(1f, 0.85f, 0.1f), count: 3, speed: 3f, life: 0.12f, size: 0.3f);
            // Each receiving client applies the stun itself, and only when the victim has a stun
            // handler.
            if (victim.data.stunHandler != null) victim.data.stunHandler.AddStun(StingStun);
        }

        internal static void StingFx(Player victim)
        {
            NetworkingManager.RPC(typeof(NotTheBees), nameof(RPCA_StingFx), victim.playerID);
        }
    }
}
