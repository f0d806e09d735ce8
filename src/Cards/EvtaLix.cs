/*
 * Defines two single-copy cards built on EffectCard. Anti-Blockbuild 3000 has its AntiBlock effect
 * reversed through AntiBlock.Undo when the card is removed. Sharknado only supplies text and
 * settings for its Sharknado effect. Both take their rarity from ExtraRarity rather than a fixed
 * value.
 */
using UnityEngine;
using UnboundLib;
using UnboundLib.Cards;
using ModdingUtils.Utils;
using EvtaLix.Core;

namespace EvtaLix.Cards
{
    // shots pass through blocks and everyone else's block gets worse. undone when the card is removed.
    public class AntiBlockbuildCard : EffectCard<EvtaLix.Effects.AntiBlock>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // AntiBlock.Undo receives the card holder and runs before the base class's removal
            // logic. Without this call, nothing in this class reverses the block changes the card
            // describes.
            EvtaLix.Effects.AntiBlock.Undo(player);
            base.OnRemoveCard(player, gun, gunAmmo, data, health, gravity, block, characterStats);
        }

        protected override string GetTitle()
        {
            return "Anti-Blockbuild 3000";
        }
        protected override string GetDescription()
        {
            return "Blocking is for cowards. Your bullets hit straight through blocks, and everyone else's block gets worse.";
        }
        protected override CardInfo.Rarity GetRarity()
        {
            // ExtraRarity is passed the name "Legendary" together with Rare, and the card uses
            // whichever value it returns.
            return ExtraRarity("Legendary", CardInfo.Rarity.Rare);
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.DestructiveRed;
        }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Damage through blocks", "150%"),
                Stat(true, "Enemy blocks", "-1"),
                Stat(true, "Enemy block cooldown", "+25%")
            };
        }
    }

    // sharknado: press Z to activate, once per round.
    public class SharknadoCard : EffectCard<EvtaLix.Effects.Sharknado>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
        }

        protected override string GetTitle()
        {
            return "Sharknado";
        }
        protected override string GetDescription()
        {
            return "Chomp chomp bitch";
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return ExtraRarity("Legendary", CardInfo.Rarity.Rare);
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.ColdBlue;
        }
        /// <summary>
        /// Display text only: the Z key, the 65% max HP bite and the one use per round are not set
        /// in this class.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "with Z", "Activate"),
                Stat(true, "Bite", "65% max HP"),
                Stat(false, "per round", "1")
            };
        }
    }
}
