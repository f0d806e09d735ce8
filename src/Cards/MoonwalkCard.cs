/*
 * Defines the Moonwalk card, ties it to MoonwalkRound through its type argument, and applies a
 * small damage and attack speed change along with its card text.
 */
using UnboundLib.Cards;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    public class MoonwalkCard : BulletModCard<MoonwalkRound>
    {
        /// <summary>
        /// The 0.9 damage is shown as -10% damage, and attackSpeed 1.1 is listed as -10% attack
        /// speed in GetStats.
        /// </summary>
        protected override void SetupGun(Gun gun, CharacterStatModifiers stats)
        {
            gun.damage = 0.9f;
            gun.attackSpeed = 1.1f;
        }

        protected override string GetTitle()
        {
            return "Moonwalk";
        }

        protected override string GetDescription()
        {
            return "Your hits make the enemy moonwalk.";
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Uncommon;
        }

        protected override CardInfoStat[] GetStats()
        {
            // These figures are text only. 2.5s mirrors Moonwalk.Duration, and the 5s cooldown
            // equals Duration plus Lockout, so edits there need matching edits here.
            return new CardInfoStat[] {
				EvtaLix.Core.ZenCard.Stat(true, "Moonwalk", "2.5s"),
				EvtaLix.Core.ZenCard.Stat(false, "Cooldown", "5s"),
				EvtaLix.Core.ZenCard.Stat(false, "Damage", "-10%"),
				EvtaLix.Core.ZenCard.Stat(false, "Attack speed", "-10%"),
			};
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.MagicPink;
        }
    }
}
