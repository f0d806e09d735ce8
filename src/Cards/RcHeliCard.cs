/*
 * RC Heli card: an RcHeliRound bullet-modifier card whose rounds, per its text, fly toward the
 * cursor. The cost is slower bullets, slower firing and less damage.
 */
using EvtaLix.Effects;

namespace EvtaLix.Cards;

public class RcHeliCard : BulletModCard<RcHeliRound>
{
    protected override void SetupGun(Gun gun, CharacterStatModifiers stats) {
        // 0.5, 1.25 and 0.85 are the multipliers behind the -50% bullet speed, -25% attack speed
        // and -15% damage lines.
        gun.projectileSpeed = 0.5f;
        gun.attackSpeed = 1.25f;
        gun.damage = 0.85f;
    }

    protected override string GetTitle() => "RC Heli";
    protected override string GetDescription() => "Every bullet is a little remote-control helicopter that flies toward your cursor.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
    protected override CardInfoStat[] GetStats() =>
    [
        Stat(true, "Bullets", "Remote"),
        Stat(false, "Bullet speed", "-50%"),
        Stat(false, "Attack speed", "-25%"),
        Stat(false, "Damage", "-15%"),
    ];
}
