/*
 * Card that modifies bullets with SlinkyRound through BulletModCard and slows both reload and
 * projectile speed.
 */
using UnityEngine;
using Photon.Pun;
using Sonigon;
using Sonigon.Internal;
using UnboundLib; 
using UnboundLib.Cards;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    public class SlinkyCard : BulletModCard<SlinkyRound>
    {
        /// <summary>
        /// SetupGun receives only the gun and stat modifiers; the 3s slinky duration and cooldown
        /// rows are not set here.
        /// </summary>
        protected override void SetupGun(Gun gun, CharacterStatModifiers stats)
        {
            gun.reloadTime = 1.2f;
            // Both are multipliers: reload takes 1.2 times as long (2s to 2.4s) and bullets fly at
            // 75% of their speed.
            gun.projectileSpeed = 0.75f;
        }

        protected override string GetTitle() => "Slinky";
        protected override string GetDescription() => "Shooting an enemy turns their legs into slinkies for 3 seconds.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            ZenCard.Stat(true, "Slinky legs", "3s"),
            ZenCard.Stat(false, "Cooldown", "3s"),
            ZenCard.Stat(false, "Reload speed", "-20%"),
            ZenCard.Stat(false, "Projectile speed", "-25%"),
        };
    }
}
