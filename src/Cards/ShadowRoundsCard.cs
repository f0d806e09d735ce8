/*
 * Defines the stackable Shadow Rounds card, which attaches the ShadowRound bullet effect through
 * BulletModCard and slows firing by 15%.
 */
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;
using ModdingUtils.Utils;
using EvtaLix.Core;

namespace EvtaLix.Cards
{
    // SHADOW ROUNDS - every bullet you fire spawns a shadow clone that follows the exact same path 0.3s later.
    public class ShadowRoundsCard : BulletModCard<EvtaLix.Effects.ShadowRound>
    {
        /// <summary>
        /// Overriding AllowMultiple to true lets the card be taken more than once.
        /// </summary>
        protected override bool AllowMultiple { get { return true; } }

        protected override void SetupGun(Gun gun, CharacterStatModifiers stats)
        {
            // attackSpeed multiplies the delay between shots, so 1.15 is the -15% attack speed in
            // GetStats. The shadow's 40% damage and 0.3s lag are not set in this class.
            gun.attackSpeed = 1.15f;
        }

        protected override string GetTitle()
        {
            return "Shadow Rounds";
        }
        protected override string GetDescription()
        {
            return "Every bullet has a shadow twin that follows the exact same path 0.3 seconds later.";
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Uncommon;
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.EvilPurple;
        }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Shadow", "+1 bullet"),
                Stat(true, "Shadow damage", "40%"),
                Stat(false, "Attack speed", "-15%")
            };
        }
    }
}
