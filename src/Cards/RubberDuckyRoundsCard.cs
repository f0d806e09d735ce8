using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    /// <summary>
    /// Rubber Ducky Rounds uses the DuckRound bullet and lowers damage. It is the one BulletModCard
    /// here that turns on stacking.
    /// </summary>
    public class RubberDuckyRoundsCard : BulletModCard<DuckRound>
    {
        protected override void SetupGun(Gun gun, CharacterStatModifiers stats)
        {
            // 0.75 pairs with the -25% damage line. The duck lifetime and "Sneaky" lines are set
            // by no value in this class.
            gun.damage = 0.75f;
        }

        protected override string GetTitle() => "Rubber Ducky Rounds";

        /// <summary>
        /// This override lets several copies be held.
        /// </summary>
        protected override bool AllowMultiple => true;

        protected override string GetDescription() =>
            "<color=#bfb23f>Quack</color>";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;

        protected override CardThemeColor.CardThemeColorType GetTheme() =>
            CardThemeColor.CardThemeColorType.FirepowerYellow;

        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                Stat(true, "Duck life", "6s"),
                Stat(true, "Bullets", "Sneaky"),
                Stat(false, "Damage", "-25%")
            };
        }
    }
}
