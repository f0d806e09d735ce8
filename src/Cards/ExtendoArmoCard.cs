/*
 * Defines a non-stackable Uncommon card titled "Mr. Fantastic" and bound to the ExtendoArmo effect
 * type. Its setup trades 15% health and slower reloads for the stretch ability that its text
 * describes.
 */
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    // Stretchy arms. Mouse button to launch, mouse button to snap back.
    public class ExtendoArmoCard : EffectCard<ExtendoArmo>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // false marks the card as non-stackable, unlike the stat-only cards that set true.
            cardInfo.allowMultiple = false;

            statModifiers.health = 0.85f;
            // 1.15 is the reload-time factor behind the "Reload speed -15%" line, since a longer
            // reload time means slower reloads.
            gun.reloadTime = 1.15f;
        }

        protected override string GetTitle() => "Mr. Fantastic";

        protected override string GetDescription() => "Hold middle mouse and pull your cursor away to stretch your arms. Press it again to snap back (this also frees stuck arms). Arms snagged on a wall pull back by themselves.";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Stretch", "Up to 5x"),
                Stat(false, "Health", "-15%"),
                Stat(false, "Reload speed", "-15%"),
            };
        }
    }
}
