/*
 * Defines a rare card that applies the CrossRound bullet modifier through its generic base and
 * pairs it with 20% cuts to damage, bullet speed and health, plus the title, text, theme and stat
 * lines the card shows.
 */
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;
namespace EvtaLix.Cards
{
    /// <summary>
    /// PARAPLEGIC
    /// Every shot fires four ways at once - forward, back, up and down.
    /// </summary>
    public class ParaplegicCard : BulletModCard<CrossRound>
    {
        /// <summary>
        /// Each field is set to 0.8, the factor behind the -20% shown on the card.
        /// </summary>
        protected override void SetupGun(Gun gun, CharacterStatModifiers stats)
        {
            gun.damage = 0.8f;              // -20% damage
            gun.projectileSpeed = 0.8f;     // -20% bullet speed
            stats.health = 0.8f;            // -20% health
        }

        protected override string GetTitle() => "Paraplegic";
        protected override string GetDescription() => "Can't aim, so shoot everywhere. Every shot fires 4 ways: forward, back, up and down.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;

        /// <summary>
        /// The true entries list the gains and the false ones the three penalties; this text is not
        /// derived from SetupGun, so both must change together.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            ZenCard.Stat(true,  "Bullets",      "4 ways"),
            ZenCard.Stat(true,  "Shots",        "Straight"),
            ZenCard.Stat(false, "Damage",       "-20%"),
            ZenCard.Stat(false, "Health",       "-20%"),
            ZenCard.Stat(false, "Bullet speed", "-20%"),
        };
    }
}
