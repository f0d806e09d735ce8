using System.Linq;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // ===== Regeneration near teammates =====
    //   Regenerates own health per stack: 5/s with no teammates at all, 15/s
    //   while an active teammate is within 6, nothing when all teammates are
    //   further away.  Only ticks while the player is active.

    public class MamasBoy : StackingEffect
    {
        public const float NearHeal = 15f;  // hp/s with a teammate within range
        public const float AloneHeal = 5f;
        public const float Range = 6f;
        private Player owner;
        private float sparkle;

        private void Start() => owner = GetComponentInParent<Player>();

        private void Update()
        {
            if (owner == null || !ZenUtil.IsActive(owner)) return;
            // This list includes inactive teammates. Only the nearness test requires a teammate to
            // be active, so a player whose teammates are all inactive or far heals nothing.
            var teammates = PlayerManager.instance.players
                .Where(p => p != null && p != owner && p.teamID == owner.teamID)
                .ToList();
            float rate;
            if (teammates.Count == 0) rate = AloneHeal;
            else if (teammates.Any(p => ZenUtil.IsActive(p)
                && Vector2.Distance(p.transform.position,
                    owner.transform.position) <= Range)) rate = NearHeal;
            else return;
            // At full health there is no heal and no sparkle.
            if (owner.data.health >= owner.data.maxHealth) return;
            // Healing scales linearly with stacks: 2 stacks near a teammate give 30 hp/s.
            owner.data.healthHandler.Heal(rate * Stacks * Time.deltaTime);
            sparkle -= Time.deltaTime;
            if (sparkle <= 0f)
            {
                sparkle = 0.35f;
                ZenFx.Puff(owner.transform.position + Vector3.up * 0.8f,
                    new Color(1f, 0.55f, 0.7f, 0.8f), 1, 1.5f, 0.12f, 0.6f);
            }
        }
    }
}
