/*
 * Registers the Claw Machine card, a single-copy Rare card whose grab-and-drag behaviour comes
 * from the ClawMachine effect type given to EffectCard. This class only supplies the card's
 * settings and the text it shows.
 */
using Photon.Pun;
using UnityEngine;
using UnboundLib;
using UnboundLib.Cards;
using ModdingUtils.Utils;
using EvtaLix.Core;

namespace EvtaLix.Cards
{
    // CLAW MACHINE - congratulations on dying! while spectating
    // you can LEFT-HOLD on any player to grab them and drag them around like a claw machine.
    public class ClawMachineCard : EffectCard<EvtaLix.Effects.ClawMachine>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // With allowMultiple false, a player can hold only one copy of this card.
            cardInfo.allowMultiple = false;
        }

        protected override string GetTitle()
        {
            return "Claw Machine";
        }
        protected override string GetDescription()
        {
            return "Dead? Still playing. While spectating, hold left-click on a player to grab them and drag them around.";
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Rare;
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.EvilPurple;
        }
        protected override CardInfoStat[] GetStats()
        {
            // These rows are display text only: the 1.5s drag time, double drag speed and
            // once-per-death limit are not set anywhere in this class.
            return new CardInfoStat[]
            {
                Stat(true, "Drag time", "1.5s"),
                Stat(true, "Drag speed", "x2"),
                Stat(false, "", "1 per death"),
            };
        }
    }
}
