/*
 * Card granting the ExtendoArmo arm-stretch ability, limited to one copy, in exchange for lower
 * health and a slower reload.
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
    public class ExtendoArmoCard : EffectCard<ExtendoArmo>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // With one copy only, the multipliers below apply once: 100 max health becomes 85 and
            // a 2s reload becomes 2.3s.
            cardInfo.allowMultiple = false;
            statModifiers.health = 0.85f;
            // reloadTime multiplies the reload duration; 1.15 lengthens it by 15%, shown on the
            // card as reload speed -15%.
            gun.reloadTime = 1.15f;
        }

        protected override string GetTitle() => "Mr. Fantastic";
        protected override string GetDescription() => "Hold middle mouse and pull your cursor away to stretch your arms. Press it again to snap back.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            ZenCard.Stat(true, "Stretch", "Up to 5x"),
            ZenCard.Stat(false, "Health", "-15%"),
            ZenCard.Stat(false, "Reload speed", "-15%"),
        };
    }
}
