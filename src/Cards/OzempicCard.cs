/*
 * A stackable card that only sets stat modifiers: more health, smaller size and faster movement.
 * It has no add or remove hooks.
 */
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Cards
{
    public class OzempicCard : ZenCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            // GetStats shows each multiplier as a percent change: health 1.25 as +25%, size 0.7 as
            // -30%, and movement speed 1.25 as +25%.
            statModifiers.health = 1.25f;
            statModifiers.sizeMultiplier = 0.7f;
            statModifiers.movementSpeed = 1.25f;
        }

        protected override string GetTitle() => "Ozempic";
        protected override string GetDescription() => "Lose a few pounds";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Health", "+25%"),
                Stat(true, "Size", "-30%"),
                Stat(true, "Movement Speed", "+25%"),
            };
        }
    }
}
