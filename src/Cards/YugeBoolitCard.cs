using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    /// <summary>
    /// Yuge Boolit uses the YugeRound bullet. It raises damage and lowers bullet speed and fire
    /// rate.
    /// </summary>
    public class YugeBoolitCard : BulletModCard<YugeRound>
    {
        protected override void SetupGun(Gun gun, CharacterStatModifiers stats)
        {
            // 1.2 is +20% damage and 0.85 is -15% bullet speed. 2 is shown as -100% attack speed,
            // so a higher attackSpeed here is listed as slower. The x4 size line is set by no
            // value in this class.
            gun.damage = 1.2f;
            gun.projectileSpeed = 0.85f;
            gun.attackSpeed = 2f;
        }

        protected override string GetTitle() => "Yuge Boolit";

        protected override string GetDescription() =>
            "Tremendous bullets. The best bullets. Everybody says so.";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

        protected override CardThemeColor.CardThemeColorType GetTheme() =>
            CardThemeColor.CardThemeColorType.DestructiveRed;

        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                Stat(true, "Bullet size", "x4"),
                Stat(true, "Damage", "+20%"),
                Stat(false, "Bullet speed", "-15%"),
                Stat(false, "Attack speed", "-100%")
            };
        }
    }
}
