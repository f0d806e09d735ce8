/*
 * Defines the Big Mama card and ties it, through its EffectCard type argument, to the BigMama
 * block ability. It also supplies the card's stat changes, text, rarity and theme.
 */
using UnboundLib.Cards;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    public class BigMamaCard : Core.EffectCard<BigMama>
    {
        /// <summary>
        /// Each value matches a line in GetStats: 1.5 health is shown as +50%, 0.85 movement speed
        /// as -15%, and 1.15 block cooldown as +15%.
        /// </summary>
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            statModifiers.health = 1.5f;
            statModifiers.movementSpeed = 0.85f;
            block.cdMultiplier = 1.15f;
        }

        protected override string GetTitle()
        {
            return "Big Mama";
        }

        protected override string GetDescription()
        {
            return "Block to body-slam the ground. Everyone close to you gets hurt, dazed and thrown away.";
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Uncommon;
        }

        /// <summary>
        /// Only the Health line is passed true. The 4s slam cooldown is plain text copied from
        /// BigMama.BaseCooldown and is not read from it, so both must change together.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[] {
				EvtaLix.Core.ZenCard.Stat(true, "Health", "+50%"),
				EvtaLix.Core.ZenCard.Stat(false, "Movement speed", "-15%"),
				EvtaLix.Core.ZenCard.Stat(false, "Block cooldown", "+15%"),
				EvtaLix.Core.ZenCard.Stat(false, "Slam cooldown", "4s"),
			};
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.MagicPink;
        }
    }
}
