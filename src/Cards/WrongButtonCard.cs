/*
 * Wrong Button card: a WrongButtonRound bullet-modifier card whose hits, per its text, swap the
 * target's shoot and block buttons for 2s.
 */
using EvtaLix.Effects;

namespace EvtaLix.Cards;

public class WrongButtonCard : BulletModCard<WrongButtonRound>
{
    protected override void SetupGun(Gun gun, CharacterStatModifiers stats) {
        // 0.85 and 1.1 are the multipliers shown on the card as -15% damage and -10% attack speed.
        gun.damage = 0.85f;
        gun.attackSpeed = 1.1f;
    }

    protected override string GetTitle() => "Wrong Button";
    protected override string GetDescription() => "Your hits swap the enemy's shoot and block buttons for 2 seconds.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    protected override CardInfoStat[] GetStats() =>
    [
        Stat(false, "Damage", "-15%"),
        Stat(false, "Attack speed", "-10%"),
    ];
}
