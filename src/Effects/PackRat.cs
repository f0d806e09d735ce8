using ModdingUtils.RoundsEffects;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // A shotgun built out of cards: every few cards held add a projectile,
    // widen the spread and trim the damage per projectile.
    public class PackRat : PerCardEffect
    {
        public const int CardsPerProjectile = 5;
        public const float SpreadPer = 0.06f;
        public const float DamageKeep = 0.90f;

        protected override int StepsFor(int cards) { return cards / CardsPerProjectile; }

        protected override void Apply(int from, int to)
        {
            Gun gun = player.data.weaponHandler != null ? player.data.weaponHandler.gun : null;
            if (gun == null) return;
            int d = to - from;
            gun.numberOfProjectiles = Mathf.Max(1, gun.numberOfProjectiles + d);
            gun.spread = Mathf.Max(0f, gun.spread + SpreadPer * d);
            // Damage scales by 0.9 for each projectile added, e.g. ×0.81 for two. When d is
            // negative it divides back.
            gun.damage *= Mathf.Pow(DamageKeep, d);
        }
    }
}
