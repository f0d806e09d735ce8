/*
 * Collects lighter cards that mix plain stat changes with attached behaviors. Stat-only cards such
 * as GottaGoFastCard set multipliers in SetupCard, and EffectCard<T> cards such as Bulber or Honk
 * bind a behavior type. BoomerangRoundsCard and MeatYeetCard replace the gun's objectsToSpawn, so
 * each projectile carries extra objects. Rarities are fixed except for Bulber, which asks
 * ExtraRarity for "Exotic" with Rare as the fallback.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    public class BoomerangRoundsCard : ZenCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            // Assigning a new array replaces whatever spawn list this card's gun template held;
            // the boomerang component comes from BoomerangTemplate.Get().
            gun.objectsToSpawn = new[] { new ObjectsToSpawn { AddToProjectile = BoomerangTemplate.Get() } };
            gun.damage = 1.2f;
            // Ammo and reflects are counts (+2 ammo, +3 bounces in the stats). Damage 1.2 and
            // reloadTime 1.2 are multipliers, shown as +20% damage and -20% reload speed.
            gun.ammo = 2;
            gun.reflects = 3;
            gun.reloadTime = 1.2f;
        }

        protected override string GetTitle() => "Boomerang Rounds";
        protected override string GetDescription() => "You know what these do.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
        protected override CardInfoStat[] GetStats() => new[]
        {
            Stat(true, "Damage", "+20%"), Stat(true, "Ammo", "+2"), Stat(true, "Bounces", "+3"), Stat(false, "Reload speed", "-20%"),
        };
    }

    /// <summary>
    /// The boulder throw lives in Bulber; the card itself only slows attack speed.
    /// </summary>
    public class BulberCard : EffectCard<Bulber>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // 1.4285715 is 1 / 0.7; GetStats presents it as -30% attack speed.
            gun.attackSpeed = 1.4285715f;
        }
        protected override string GetTitle() => "Bulber";
        protected override string GetDescription() => "Press Q to rip a boulder out of the ground and hurl it at your cursor.";
        /// <summary>
        /// Requests "Exotic" where the epic-tier cards request "Epic"; Rare is used as the
        /// fallback.
        /// </summary>
        protected override CardInfo.Rarity GetRarity() => ExtraRarity("Exotic", CardInfo.Rarity.Rare);
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.NatureBrown;
        protected override CardInfoStat[] GetStats() => new[]
        {
            Stat(true, "Damage", "40"), Stat(true, "Knockback", "Absurd"), Stat(false, "Attack speed", "-30%"), Stat(false, "Cooldown", "5s"),
        };
    }

    public class EmotionalDamageCard : EffectCard<EmotionalDamage>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // The extra damage is a 1.25 multiplier, the +25% row; the roasts come from
            // EmotionalDamage.
            gun.damage = 1.25f;
        }
        protected override string GetTitle() => "Emotional Damage";
        protected override string GetDescription() => "Your bullets hurt their feelings too.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
        protected override CardInfoStat[] GetStats() => new[] { Stat(true, "Damage", "+25%"), Stat(true, "Roasts", "Unlimited") };
    }

    public class GottaGoFastCard : ZenCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            // Move speed 1.5, size 0.75 and health 0.75 are the +50%, -25% and -25% rows. Attack
            // speed 0.85 is listed as +15%.
            statModifiers.movementSpeed = 1.5f;
            statModifiers.sizeMultiplier = 0.75f;
            statModifiers.health = 0.75f;
            gun.attackSpeed = 0.85f;
        }
        protected override string GetTitle() => "Gotta Go Fast";
        protected override string GetDescription() => "Zoom zoom. Smaller, faster, squishier.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;
        protected override CardInfoStat[] GetStats() => new[]
        {
            Stat(true, "Move speed", "+50%"), Stat(true, "Attack speed", "+15%"), Stat(true, "Size", "-25%"), Stat(false, "Health", "-25%"),
        };
    }

    /// <summary>
    /// There is no SetupStats override, so the card changes no stats itself; the blast and its
    /// damage come from Honk.
    /// </summary>
    public class HonkCard : EffectCard<Honk>
    {
        protected override string GetTitle() => "HONK";
        protected override string GetDescription() => "HONK (blasts enemy into closest barrier)";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
        protected override CardInfoStat[] GetStats() => new[] { Stat(true, "Damage", "25% of gun"), Stat(false, "Cooldown", "6s") };
    }

    // Meat Yeet: wiener rounds that fly off map edges to the other side like vanilla screen wrap,
    // and replace the old one when you shoot again.
    public class MeatYeetCard : ZenCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            // 9999 bounces is what GetStats labels Infinite.
            gun.reflects = 9999;
            gun.gravity = 0.6f;
            gun.damage = 1.25f;
            // The MeatYeetRound spawn is always first. The object from VanillaScreenEdge.Get() is
            // appended only when that call returns non-null, so screen wrapping depends on the
            // lookup succeeding.
            var spawns = new System.Collections.Generic.List<ObjectsToSpawn>
            {
                BulletTemplates.Spawn<MeatYeetRound>(),
            };
            var vanilla = VanillaScreenEdge.Get();
            if (vanilla != null) spawns.Add(vanilla);
            gun.objectsToSpawn = spawns.ToArray();
        }

        protected override string GetTitle() => "Meat Yeet";
        protected override string GetDescription() => "Yeet that meat. Shooting replaces old meat with new meat.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
        protected override CardInfoStat[] GetStats() => new[]
        {
            Stat(true, "Bounces", "Infinite"), Stat(true, "Damage", "+25%"), Stat(false, "Wieners", "2 at a time"),
        };
    }
}
