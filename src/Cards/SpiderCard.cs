/*
 * Defines a non-stackable card bound to the Spider effect type, with its rarity from
 * ZenCard.ExtraRarity("Exotic", Rare). Setup trades 15% health for faster movement and lifesteal.
 */
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    // Climb around and swat away nearby pests with your legs.
    public class SpiderCard : EffectCard<Spider>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;

            statModifiers.health = 0.85f;
            statModifiers.movementSpeed = 1.3f;
            // lifeSteal 0.2 is shown as "+20%", alongside movement 1.3 ("+30%") and health 0.85
            // ("-15%"). The 'Q' retract in the description is not handled in this class.
            statModifiers.lifeSteal = 0.2f;
        }

        protected override string GetTitle() => "Spider";

        protected override string GetDescription() => "Climb around like a spider and swat away any nearby pests. Retract legs with 'Q'";

        protected override CardInfo.Rarity GetRarity() => ZenCard.ExtraRarity("Exotic", CardInfo.Rarity.Rare);

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Movement speed", "+30%"),
                Stat(true, "Lifesteal", "+20%"),
                Stat(false, "Health", "-15%"),
            };
        }
    }
}
