/*
 * Defines five bullet cards on BulletModCard. Each pairs one bullet effect type (SplitRound,
 * MergeRound, DisplaceRound, SnakeRound or BullseyeRound) with gun changes in SetupGun and its
 * card text. The bullet behaviour belongs to the effect types; these classes set only multipliers,
 * whether the card stacks, and what it shows.
 */
using System.Linq;
using UnityEngine;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.GameModes;
using EvtaLix.Core;

namespace EvtaLix.Cards
{
    /// <summary>
    /// Split Decision stacks through AllowMultiple.
    /// </summary>
    public class SplitDecisionCard : BulletModCard<Effects.SplitRound>
    {
        protected override bool AllowMultiple { get { return true; } }
        protected override void SetupGun(Gun gun, CharacterStatModifiers stats)
        {
            // attackSpeed multiplies the delay between shots and projectileSpeed multiplies bullet
            // speed. Both 1.25 values therefore lengthen the gap between shots and make bullets
            // faster.
            gun.attackSpeed = 1.25f;
            gun.projectileSpeed = 1.25f;
        }

        protected override string GetTitle() { return "Split Decision"; }
        protected override string GetDescription() { return "Your bullets fly straight, then split in two. Both halves hit just as hard."; }
        protected override CardInfo.Rarity GetRarity() { return CardInfo.Rarity.Uncommon; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.FirepowerYellow; }

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Bullets", "Split in 2"),
                Stat(true, "Bullet speed", "+25%"),
                Stat(false, "Attack speed", "-25%")
            };
        }
    }

    // TRIPLE THREAT - three bullets fly straight, then FUSE into one big bullet (Merge effect).
    // Attack speed -20%.
    public class TripleThreatCard : BulletModCard<Effects.MergeRound>
    {
        protected override void SetupGun(Gun gun, CharacterStatModifiers stats)
        {
            // A 1.2 shot delay is the -20% attack speed. The fused damage and size rows are not
            // set here, and AllowMultiple is left at the base class value.
            gun.attackSpeed = 1.2f;
        }

        protected override string GetTitle() { return "Triple Threat"; }
        protected override string GetDescription() { return "Fire three bullets side by side that fly straight and fuse into one big bullet."; }
        protected override CardInfo.Rarity GetRarity() { return CardInfo.Rarity.Uncommon; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.MagicPink; }

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Fused damage", "+50%"),
                Stat(true, "Fused size", "+70%"),
                Stat(false, "Attack speed", "-20%")
            };
        }
    }

    /// <summary>
    /// Displacement stacks and has the largest fire-rate cost in this file. A 2x shot delay appears
    /// in GetStats as -50% attack speed, and a 1.2 reload multiplier appears as +20%.
    /// </summary>
    public class DisplacementCard : BulletModCard<Effects.DisplaceRound>
    {
        protected override bool AllowMultiple { get { return true; } }
        protected override void SetupGun(Gun gun, CharacterStatModifiers stats)
        {
            gun.attackSpeed = 2f;
            gun.reloadTime = 1.2f;
        }

        protected override string GetTitle() { return "Displacement"; }
        protected override string GetDescription() { return "Get away from me."; }
        protected override CardInfo.Rarity GetRarity() { return CardInfo.Rarity.Rare; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.EvilPurple; }

        /// <summary>
        /// The teleport on hit and its 2s cooldown are display text; nothing in this class sets
        /// them.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "on hit", "Teleport enemy"),
                Stat(false, "Attack speed", "-50%"),
                Stat(false, "Reload time", "+20%"),
                Stat(false, "Teleport cooldown", "2s")
            };
        }
    }

    /// <summary>
    /// Snake Shot stacks and scales damage by 0.65 (-35%) and reload time by 1.3 (+30%).
    /// </summary>
    public class SnakeShotCard : BulletModCard<Effects.SnakeRound>
    {
        protected override bool AllowMultiple { get { return true; } }
        protected override void SetupGun(Gun gun, CharacterStatModifiers stats)
        {
            gun.damage = 0.65f;
            gun.reloadTime = 1.3f;
        }

        protected override string GetTitle() { return "Snake Shot"; }
        protected override string GetDescription() { return "Sssss. Imma snekk."; }
        protected override CardInfo.Rarity GetRarity() { return CardInfo.Rarity.Rare; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.PoisonGreen; }

        /// <summary>
        /// The head, body and two-snakes rows are display text and are not set in this class.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Head", "100% damage"),
                Stat(true, "Body", "50% damage"),
                Stat(true, "Snakes at once", "2"),
                Stat(false, "Reload time", "+30%"),
                Stat(false, "Damage", "-35%")
            };
        }
    }

    // shoot an enemy to mark them with a target. your next 3 shots home in on them.
    public class BullseyeCard : BulletModCard<Effects.BullseyeRound>
    {
        /// <summary>
        /// Bullseye sets bullet speed to 0.75 and damage to 0.8 of their values, the -25% and -20%
        /// rows in GetStats, and does not override AllowMultiple.
        /// </summary>
        protected override void SetupGun(Gun gun, CharacterStatModifiers stats)
        {
            gun.projectileSpeed = 0.75f;
            gun.damage = 0.8f;
        }

        protected override string GetTitle() { return "Bullseye"; }
        protected override string GetDescription() { return "Shoot an enemy to slap a target over their head. Your next 3 shots home in on them."; }
        protected override CardInfo.Rarity GetRarity() { return CardInfo.Rarity.Uncommon; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DestructiveRed; }

        /// <summary>
        /// The three homing shots are display text; the mark and the shot count are not set in this
        /// class.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "", "3 Homing Shots"),
                Stat(false, "Bullet speed", "-25%"),
                Stat(false, "Damage", "-20%")
            };
        }
    }
}
