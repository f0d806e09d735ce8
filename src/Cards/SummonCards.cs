/*
 * Defines the pet cards: an abstract PetCard base over EffectCard, whose effect type must derive
 * from StackingEffect, and twelve concrete pets. The pets differ only in effect type and card
 * text. PetCard.SetupStats marks each pet as single-copy, calls ZenCard.AllowReAdd, and then
 * passes statModifiers to the virtual Pet hook. Only the Fairy overrides that hook. Rarity is
 * fixed to Uncommon in the base and no pet here overrides it, while each subclass supplies its
 * title, description, theme and stats. Unlike the spell cards, pets set no block cooldown
 * multiplier.
 */
using UnboundLib.Cards;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    /// <summary>
    /// Pet cards. Picking one summons a pet; only one of each can be held.
    /// </summary>
    public abstract class PetCard<T> : EffectCard<T> where T : StackingEffect
    {
        /// <summary>
        /// The card flags are set first and Pet runs last. Pet receives only statModifiers, so a
        /// subclass can change player stats but not cardInfo, the gun or the block.
        /// </summary>
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Unlike Sorting Hat and Elder Wand, a pet cannot be offered again once held, so a
            // player has at most one copy of each pet.
            cardInfo.allowMultiple = false;
            ZenCard.AllowReAdd(cardInfo);
            // For every pet except the Fairy this calls the empty default.
            Pet(statModifiers);
        }

        /// <summary>Extra stat tweaks for the pet card (set statModifiers.xyz).</summary>
        protected virtual void Pet(CharacterStatModifiers statModifiers) { }

        /// <summary>
        /// Shared by all pets here, since none of them overrides it.
        /// </summary>
        protected override CardInfo.Rarity GetRarity() { return CardInfo.Rarity.Uncommon; }
    }

    /// <summary>
    /// Uses the base setup unchanged, so the card changes no player stats.
    /// </summary>
    public class SummonDragonCard : PetCard<PetDragon>
    {
        protected override string GetTitle() { return "Baby Dragon"; }
        protected override string GetDescription() { return "Breathes fire at the closest enemy it can see."; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DestructiveRed; }
        protected override CardInfoStat[] GetStats()
        {
            // The "2.5s" cooldown and the damage figures are display text; this card sets none of
            // them.
            return new CardInfoStat[] { ZenCard.Stat(true, "Fire", "30% dmg"), ZenCard.Stat(true, "Burn", "+15% over 3s"), ZenCard.Stat(false, "Cooldown", "2.5s") };
        }
    }

    public class SummonFairyCard : PetCard<PetFairy>
    {
        /// <summary>
        /// Adds 15 to regen, matching the "+15 HP/s" stat line. This is the only pet card that
        /// changes player stats.
        /// </summary>
        protected override void Pet(CharacterStatModifiers statModifiers) { statModifiers.regen = 15f; }
        protected override string GetTitle() { return "Fairy"; }
        protected override string GetDescription() { return "Heals you"; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.MagicPink; }
        protected override CardInfoStat[] GetStats()
        {
            // A single entry, because the Fairy lists no cost.
            return new CardInfoStat[] { ZenCard.Stat(true, "Regen", "+15 HP/s") };
        }
    }

    public class SummonRobotCard : PetCard<PetRobot>
    {
        protected override string GetTitle() { return "Robot"; }
        protected override string GetDescription() { return "Lasers the closest enemy it can see."; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.TechWhite; }
        protected override CardInfoStat[] GetStats()
        {
            // Laser damage and cooldown are display text only.
            return new CardInfoStat[] { ZenCard.Stat(true, "Lasers", "40% dmg"), ZenCard.Stat(false, "Cooldown", "1.2s") };
        }
    }

    public class SummonPuppyCard : PetCard<PetPuppy>
    {
        protected override string GetTitle() { return "Puppy"; }
        /// <summary>
        /// Blocking is mentioned here, but this card sets no block fields.
        /// </summary>
        protected override string GetDescription() { return "Bites the closest enemy every few seconds, and whenever you block."; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.NatureBrown; }
        protected override CardInfoStat[] GetStats()
        {
            // No cooldown entry, unlike most pets.
            return new CardInfoStat[] { ZenCard.Stat(true, "Bite", "60% dmg"), ZenCard.Stat(true, "Stun", "1.5s") };
        }
    }

    public class SummonFrogCard : PetCard<PetFrog>
    {
        protected override string GetTitle() { return "Frog"; }
        protected override string GetDescription() { return "Tongue-yanks the closest enemy toward you."; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.PoisonGreen; }
        protected override CardInfoStat[] GetStats()
        {
            // Three entries; "Tongue" is a word rather than a value.
            return new CardInfoStat[] { ZenCard.Stat(true, "Yanks", "Tongue"), ZenCard.Stat(true, "Damage", "15%"), ZenCard.Stat(false, "Cooldown", "4s") };
        }
    }

    public class SummonBatCard : PetCard<PetBat>
    {
        protected override string GetTitle() { return "Bat"; }
        protected override string GetDescription() { return "Drinks from the closest enemy, healing you the same amount."; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.EvilPurple; }
        protected override CardInfoStat[] GetStats()
        {
            // The same 15% covers both the drain and the heal, as the description says.
            return new CardInfoStat[] { ZenCard.Stat(true, "Drain + heal", "15% max HP"), ZenCard.Stat(false, "Cooldown", "2s") };
        }
    }

    public class SummonRockCard : PetCard<PetRock>
    {
        protected override string GetTitle() { return "Pet Rock"; }
        protected override string GetDescription() { return "A big rock orbits you and bonks anyone it touches."; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.NatureBrown; }
        protected override CardInfoStat[] GetStats()
        {
            // No cooldown or cost entry; both lines are gains.
            return new CardInfoStat[] { ZenCard.Stat(true, "Bonk", "30% dmg"), ZenCard.Stat(true, "Knockback", "Great") };
        }
    }

    public class SummonHornetCard : PetCard<PetHornet>
    {
        protected override string GetTitle() { return "Hornet"; }
        protected override string GetDescription() { return "Hovers by you and zips at any enemy who gets close, stinging them still."; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
        protected override CardInfoStat[] GetStats()
        {
            // A one-second stun against a four-second cooldown, both as text.
            return new CardInfoStat[] { ZenCard.Stat(true, "Stun", "1s"), ZenCard.Stat(false, "Cooldown", "4s") };
        }
    }

    public class SummonRavenCard : PetCard<PetRaven>
    {
        protected override string GetTitle() { return "Raven"; }
        /// <summary>
        /// The "3" here and the "Pecks" stat are written separately and must be changed together.
        /// </summary>
        protected override string GetDescription() { return "Swoops at a nearby enemy 3 times, then flies back. Each fly-by can be dodged."; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.EvilPurple; }
        protected override CardInfoStat[] GetStats()
        {
            // Six seconds is the longest pet cooldown listed in this file.
            return new CardInfoStat[] { ZenCard.Stat(true, "per peck", "5% max HP"), ZenCard.Stat(true, "Pecks", "3"), ZenCard.Stat(false, "Cooldown", "6s") };
        }
    }

    public class SummonEvilEyeCard : PetCard<PetEvilEye>
    {
        protected override string GetTitle() { return "Evil Eye"; }
        protected override string GetDescription() { return "Hovers by you and glares at nearby enemies. They're too scared to shoot."; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.EvilPurple; }
        protected override CardInfoStat[] GetStats()
        {
            // The silence length is display text only.
            return new CardInfoStat[] { ZenCard.Stat(true, "Silence", "1s"), ZenCard.Stat(false, "Cooldown", "4s") };
        }
    }

    public class SummonTerraprismaCard : PetCard<PetTerraprisma>
    {
        protected override string GetTitle() { return "Terraprisma"; }
        protected override string GetDescription() { return "A prism sword. It lunges at a nearby enemy, slashes 3 times and comes back."; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.MagicPink; }
        protected override CardInfoStat[] GetStats()
        {
            // Like the Raven, the slash count is repeated in the description and must match by
            // hand.
            return new CardInfoStat[] { ZenCard.Stat(true, "Slash", "8% max HP"), ZenCard.Stat(true, "Slashes", "3"), ZenCard.Stat(false, "Cooldown", "4s") };
        }
    }

    public class SummonMirrorCard : PetCard<PetMirror>
    {
        protected override string GetTitle() { return "Magic Mirror"; }
        protected override string GetDescription() { return "Any enemy who gets too close to you is warped somewhere nearby."; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.ColdBlue; }
        protected override CardInfoStat[] GetStats()
        {
            // The last pet lists only the warp and its cooldown.
            return new CardInfoStat[] { ZenCard.Stat(true, "Enemies", "Warp"), ZenCard.Stat(false, "Cooldown", "5s") };
        }
    }
}
