/*
 * Card that, when picked, makes each shot carry a boomerang object built by BoomerangTemplate and
 * raises damage, ammo and bounce count while lengthening reload.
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
    public class BoomerangRoundsCard : ZenCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Copies may stack, so a second pick adds another spawn entry plus another +2 ammo and
            // +3 bounces on top of the first.
            cardInfo.allowMultiple = true;

            // AddToProjectile attaches the given object to each bullet this gun fires; the array
            // holds one entry, built from whatever BoomerangTemplate.Get() returns at setup.
            gun.objectsToSpawn = new ObjectsToSpawn[]
            {
                new ObjectsToSpawn
                {
                    AddToProjectile = BoomerangTemplate.Get(),
                }
            };

            gun.damage = 1.2f;                 // +20%
            gun.ammo = 2;                      // +2
            gun.reflects = 3;                  // +3 bounces
            // reloadTime multiplies the reload duration, so a 2s reload becomes 2.4s.
            gun.reloadTime = 1.2f;             // -20%
        }

        protected override string GetTitle() => "Boomerang Rounds";
        protected override string GetDescription() => "You know what these do.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            ZenCard.Stat(true, "Damage", "+20%"),
            ZenCard.Stat(true, "Ammo", "+2"),
            ZenCard.Stat(true, "Bounces", "+3"),
            ZenCard.Stat(false, "Reload speed", "-20%"),
        };
    }
}
