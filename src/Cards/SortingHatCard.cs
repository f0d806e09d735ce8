/*
 * Defines three cards. Sorting Hat and Elder Wand can be taken more than once. Each time one is
 * added, except on a re-add, it calls Mulligan.AddHand with SpellList.Hand, once for Sorting Hat
 * and Picks times for Elder Wand. Elder Wand also slows blocking and lowers health. Max Ammo is an
 * EffectCard paired with the MaxAmmo effect; it adds ammo and slows blocking.
 */
using UnboundLib.Cards;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    /// <summary>
    /// Gain +1 Mulligan which only gives spell cards.
    /// </summary>
    public class SortingHatCard : ZenCard
    {
        /// <summary>
        /// Setup only changes card flags; Sorting Hat sets no stat changes.
        /// </summary>
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Allowing multiples lets the card be offered again after it is taken, so each copy
            // can grant another hand.
            cardInfo.allowMultiple = true;
            ZenCard.AllowReAdd(cardInfo);
        }
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // On a re-add this returns before AddHand, so a re-added copy does not queue another
            // hand.
            if (IsReAdd())
            {
                return;
            }
            // Passes SpellList.Hand as the hand source, the same source Elder Wand uses.
            Mulligan.AddHand(player, SpellList.Hand);
        }
        protected override string GetTitle() { return "Sorting Hat"; }
        protected override string GetDescription() { return "Pick a spell"; }
        protected override CardInfo.Rarity GetRarity() { return CardInfo.Rarity.Uncommon; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.NatureBrown; }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[] { ZenCard.Stat(true, "Spell Choice", "+1") };
        }
    }

    /// <summary>Elder Wand: +3 Mulligan, but slower block and less health.</summary>
    public class ElderWandCard : ZenCard
    {
        /// <summary>
        /// Used both by the loop in OnAddCard and by the stat text. With 3, AddHand runs three
        /// times and the card shows "+3", so the two always agree.
        /// </summary>
        public const int Picks = 3;
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            ZenCard.AllowReAdd(cardInfo);
            // 1.2 is the "+20%" block cooldown line below.
            block.cdMultiplier = 1.2f;
            // A health multiplier: 0.85 is 1 − 0.15, shown as "-15%".
            statModifiers.health = 0.85f;
        }
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // As with Sorting Hat, a re-add skips the hand grant. The cooldown and health changes
            // from SetupCard are not affected by this check.
            if (IsReAdd())
            {
                return;
            }
            // Each pass queues one hand from the same source, so three passes give three hands.
            for (int i = 0; i < Picks; i++)
            {
                Mulligan.AddHand(player, SpellList.Hand);
            }
        }
        protected override string GetTitle() { return "Elder Wand"; }
        protected override string GetDescription() { return "The most powerful wand ever made. Pick 3 spells."; }
        protected override CardInfo.Rarity GetRarity() { return ZenCard.ExtraRarity("Epic", CardInfo.Rarity.Rare); }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.EvilPurple; }
        protected override CardInfoStat[] GetStats()
        {
            // Builds the first entry from Picks, so "+" + 3 becomes "+3".
            return new CardInfoStat[]
            {
                ZenCard.Stat(true, "Spell Choices", "+" + Picks),
                ZenCard.Stat(false, "Block cooldown", "+20%"),
                ZenCard.Stat(false, "Health", "-15%")
            };
        }
    }

    /// <summary>Max Ammo: refill your whole clip every block (at the cost of a slower block).</summary>
    public class MaxAmmoCard : EffectCard<MaxAmmo>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Two extra ammo, matching the "+2" stat line.
            gun.ammo = 2;
            // 1.1 gives the "+10%" block cooldown line.
            block.cdMultiplier = 1.1f;
        }
        protected override string GetTitle() { return "Max Ammo"; }
        protected override string GetDescription() { return "Every block reloads your gun instantly."; }
        protected override CardInfo.Rarity GetRarity() { return CardInfo.Rarity.Common; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.PoisonGreen; }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[] { ZenCard.Stat(true, "Ammo", "+2"), ZenCard.Stat(false, "Block cooldown", "+10%") };
        }
    }
}
