/*
 * A stackable card that sets the gun's objectsToSpawn to a StalkerRound template from
 * BulletTemplates. It pays for this with lower damage, slower attacks and slower reloads.
 */
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    public class StalkerRoundsCard : ZenCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;

            // A new one-element array is assigned, which replaces whatever objectsToSpawn held on
            // this card's gun instead of appending to it.
            gun.objectsToSpawn = new[] { BulletTemplates.Spawn<StalkerRound>() };

            // GetStats shows damage 0.4 as -60%, attackSpeed 1.5 as -50% attack speed, and
            // reloadTime 1.2 as -20% reload speed.
            gun.damage = 0.4f;
            gun.attackSpeed = 1.5f;
            gun.reloadTime = 1.2f;
        }

        protected override string GetTitle() => "Stalker Rounds";
        protected override string GetDescription() => "Normal bullets - until one spots an enemy. Then it stops, stares, and hunts them down.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(false, "Damage", "-60%"),
                Stat(false, "Attack speed", "-50%"),
                Stat(false, "Reload speed", "-20%"),
            };
        }
    }
}
