/*
 * Defines the Quadriplegic card, which attaches the CrossRound bullet effect through BulletModCard
 * and cuts damage, bullet speed and health by 20%.
 */
using UnityEngine;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.GameModes;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    // QUADRIPLEGIC - can't aim, shoots in all directions (forward, back, up, down).
    public class QuadriplegicCard : BulletModCard<EvtaLix.Effects.CrossRound>
    {
        /// <summary>
        /// BulletModCard passes in both the gun and the stat modifiers, so gun and player values
        /// are set together in this one method.
        /// </summary>
        protected override void SetupGun(Gun gun, CharacterStatModifiers stats)
        {
            // All three values are 0.8 multipliers, matching the -20% rows in GetStats; the
            // four-way firing itself is not set here.
            gun.damage = 0.8f;
            gun.projectileSpeed = 0.8f;
            stats.health = 0.8f;
        }

        protected override string GetTitle()
        {
            return "Quadriplegic";
        }
        protected override string GetDescription()
        {
            return "Can't aim, so shoot everywhere. Every shot fires 4 ways: forward, back, up and down.";
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Rare;
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.DestructiveRed;
        }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Shots", "Straight"),
                Stat(false, "Damage", "-20%"),
                Stat(false, "Health", "-20%"),
                Stat(false, "Bullet speed", "-20%")
            };
        }
    }
}
