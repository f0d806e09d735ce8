using UnityEngine;
using UnboundLib;
using UnboundLib.Cards;
using ModdingUtils.Utils;
using EvtaLix.Core;

namespace EvtaLix.Cards
{
    // sonic - press Q to curl up and roll at full speed, press Q again to stop
    public class SonicCard : EffectCard<EvtaLix.Effects.Sonic>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Single copy, since Q toggles one roll effect.
            cardInfo.allowMultiple = false;
            // +30% move speed always (walking, not just rolling) so it's not just "free speed while rolling"
            statModifiers.movementSpeed = 1.3f;
        }

        protected override string GetTitle()
        {
            return "Sonic";
        }
        protected override string GetDescription()
        {
            return "Press Q to curl up and roll at full speed. Press Q again to stop. Block abilities activated on roll hit.";
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Rare;
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.ColdBlue;
        }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Move speed", "+30%"),
                Stat(true, "Roll knockback", "+500%"),
                Stat(false, "Cooldown", "5s"),
            };
        }
    }
}
