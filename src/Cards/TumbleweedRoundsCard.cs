using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    /// <summary>
    /// Tumbleweed Rounds uses the TumbleweedRound bullet and lowers damage by a fifth.
    /// </summary>
    public class TumbleweedRoundsCard : BulletModCard<TumbleweedRound>
    {
        protected override void SetupGun(Gun gun, CharacterStatModifiers stats)
        {
            // 0.8 pairs with the -20% damage line. The 3.5 s, +300% knockback and 60% figures are
            // display text only, set by no value here.
            gun.damage = 0.8f;
        }

        protected override string GetTitle() => "Tumbleweed Rounds";

        protected override string GetDescription() =>
            "Bullets that hit the floor become tumbleweeds " +
            "bumping into enemies for 60% of your bullet damage.";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

        protected override CardThemeColor.CardThemeColorType GetTheme() =>
            CardThemeColor.CardThemeColorType.NatureBrown;

        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                Stat(true, "Tumbleweeds", "3.5s"),
                Stat(true, "Knockback", "+300%"),
                Stat(false, "Damage", "-20%")
            };
        }
    }
}
