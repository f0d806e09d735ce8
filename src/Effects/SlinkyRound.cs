/*
 * Attaches one SlinkyHit to each fired bullet that has a ProjectileHit, gives it the shooter, and
 * adds it to the hit effects only once.
 */
using UnityEngine;
using EvtaLix.Core;
namespace EvtaLix.Effects
{
    public class SlinkyRound : BulletMod
    {
        protected override void OnBulletStart()
        {
            var hit = bullet.GetComponentInChildren<ProjectileHit>();
            if (hit == null) { return; }
            var h = bullet.GetComponent<SlinkyHit>() ?? bullet.AddComponent<SlinkyHit>();
            h.shooter = shooter;
            if (hit.effects != null && !hit.effects.Contains(h)) { hit.effects.Add(h); }
        }
    }
}
