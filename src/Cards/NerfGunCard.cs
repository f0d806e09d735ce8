/*
 * A Nerf Gun card that uses the NerfRound bullet. It raises bullet speed, ammo and fire rate and
 * lowers damage.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    public class NerfGunCard : BulletModCard<NerfRound>
    {
        /// <summary>
        /// Each value matches a line in GetStats. 1.5 is +50% speed, 10 is +10 ammo and 0.35 is
        /// -65% damage. An attackSpeed of 0.5 is shown as +100% attack speed, the reverse of
        /// YugeBoolit's 2 shown as -100%.
        /// </summary>
        protected override void SetupGun(Gun gun, CharacterStatModifiers stats)
        {
            gun.projectileSpeed = 1.5f;
            gun.attackSpeed = 0.5f;
            gun.ammo = 10;
            gun.damage = 0.35f;
        }

        protected override string GetTitle() => "Nerf Gun";

        protected override string GetDescription() => "Nerf this.";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;

        protected override CardThemeColor.CardThemeColorType GetTheme() =>
            CardThemeColor.CardThemeColorType.ColdBlue;

        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                Stat(true, "Bullet speed", "+50%"),
                Stat(true, "Ammo", "+10"),
                Stat(true, "Attack speed", "+100%"),
                Stat(false, "Damage", "-65%")
            };
        }
    }
}
