/*
 * Defines Good Boy and Good Girl, two single-copy cards that differ only in their effect type,
 * theme and text. The first promises an extra Common pick after a round win and the second an
 * extra Uncommon pick. Neither class sets any stat or grants any pick itself; that is left to the
 * GoodBoy and GoodGirl effect types passed to EffectCard. Both cards get their rarity from
 * ExtraRarity with Rare as the second argument.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using HarmonyLib;
using UnboundLib;
using ModdingUtils.RoundsEffects;
using UnboundLib.Cards;
using Photon.Pun;
using EvtaLix.Core;

namespace EvtaLix.Cards
{
    // GOOD BOY - treat when you win a round! you get +1 pick from Common cards.
    public class GoodBoyCard : EffectCard<EvtaLix.Effects.GoodBoy>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Each card is limited to one copy per player. They are separate cards, so holding
            // Good Boy does not stop a player from also taking Good Girl.
            cardInfo.allowMultiple = false;
        }

        protected override string GetTitle()
        {
            return "Good Boy";
        }
        protected override string GetDescription()
        {
            return "Who's a good boy? Win a round and you get a treat: an extra pick from Common cards.";
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return ExtraRarity("Legendary", CardInfo.Rarity.Rare);
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.NatureBrown;
        }
        protected override CardInfoStat[] GetStats()
        {
            // Display text only: the rarity of the extra pick is not enforced in this class.
            return new CardInfoStat[]
            {
                Stat(true, "Round win", "+1 Common pick"),
            };
        }
    }

    // GOOD GIRL - treat when you win a round! you get +1 pick from Uncommon cards.
    public class GoodGirlCard : EffectCard<EvtaLix.Effects.GoodGirl>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
        }

        protected override string GetTitle()
        {
            return "Good Girl";
        }
        protected override string GetDescription()
        {
            return "Who's a good girl? Win a round and you get a treat: an extra pick from Uncommon cards.";
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return ExtraRarity("Legendary", CardInfo.Rarity.Rare);
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.MagicPink;
        }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Round win", "+1 Uncommon pick"),
            };
        }
    }
}
