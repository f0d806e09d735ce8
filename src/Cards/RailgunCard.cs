/*
 * Defines a bullet-modifier card keyed to RailgunRound whose gun setup sets projectile speed 3.0,
 * damage 1.3, ignoreWalls, ammo -1 and attack speed 1.4. The rest returns display text and four
 * stat lines.
 */
using EvtaLix.Core;
using EvtaLix.Effects;
using EvtaLix.Util;

namespace EvtaLix.Cards;

public class RailgunCard : BulletModCard<RailgunRound>
{
    protected override void SetupGun(Gun gun, CharacterStatModifiers stats)
    {
        gun.projectileSpeed = 3.0f;
        gun.damage = 1.3f;
        gun.ignoreWalls = true;
        // ammo takes -1 as a plain offset, matching the Ammo -1 stat line, while the speed and
        // damage factors show as +200% and +30%.
        gun.ammo = -1;
        gun.attackSpeed = 1.4f;
    }

    // Z

    protected override string GetTitle() => "Railgun";
    protected override string GetDescription() =>
        "Bullets punch through 1 wall" +
        " - dealing 50% less damage if they have passed through a wall.";
    protected override Rarity GetRarity() => Rarity.Rare;
    protected override CardThemeColor.CardThemeColorType GetTheme() =>
        CardThemeColor.CardThemeColorType.TechWhite;
    protected override CardInfoStat[] GetStats() =>
    [
        Stat(true, "Bullet speed", "+200%"),
        Stat(true, "Damage", "+30%"),
        Stat(false, "Ammo", "-1"),
        Stat(false, "Attack speed", "-40%")
    ];
}
