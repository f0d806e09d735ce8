/*
 * Four cards that each give the player one pet, with the pet's behaviour taken from the matching
 * Summon type passed to PetCard<T>. Each card supplies only its title, description, colour theme
 * and stat rows, and the base class builds the card from them. The stat values are literal display
 * text, so changing a pet's constants does not update its card.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    public class SummonGhostCard : PetCard<PetGhost>
    {
        protected override string GetTitle() => "Ghost";
        protected override string GetDescription() => "Haunts the closest enemy, slowing them down.";
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
        /// <summary>
        /// These strings repeat PetGhost.SlowTime, DamageFrac (0.1) and Every (4) by hand.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] { ZenCard.Stat(true, "Slow", "2s"), ZenCard.Stat(true, "Damage", "10% of gun"), ZenCard.Stat(false, "Cooldown", "4s") };
    }

    public class SummonCatCard : PetCard<PetCat>
    {
        protected override string GetTitle() => "Cat";
        protected override string GetDescription() => "Hisses at anyone who gets close, and whenever you block, shoving them away.";
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
        /// <summary>
        /// "20% dmg" and "4s" match PetCat.DamageFrac and PetCat.Every; "Big" stands for the shove
        /// speed of 45.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] { ZenCard.Stat(true, "Scratch", "20% dmg"), ZenCard.Stat(true, "Shove", "Big"), ZenCard.Stat(false, "Cooldown", "4s") };
    }

    public class SummonChickenCard : PetCard<PetChicken>
    {
        protected override string GetTitle() => "Chicken";
        protected override string GetDescription() => "Lays exploding eggs.";
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
        /// <summary>
        /// "100% dmg" matches PetChicken.DamageFrac, but the egg's damage uses its own literal
        /// multiplier of 1 rather than that constant.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] { ZenCard.Stat(true, "Eggsplosion", "100% dmg"), ZenCard.Stat(false, "Cooldown", "3s") };
    }

    public class SummonUfoCard : PetCard<PetUfo>
    {
        protected override string GetTitle() => "Flying Saucer";
        protected override string GetDescription() => "Flies over a nearby enemy and beams them up off the ground.";
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
        /// <summary>
        /// "2s" is PetUfo.LiftTime; the 0.35s flight before the lift is not shown.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] { ZenCard.Stat(true, "Lift", "2s"), ZenCard.Stat(false, "Cooldown", "5s") };
    }
}
