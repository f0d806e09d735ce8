/*
 * Coe card: a CoeRound bullet-modifier card whose gun setup halves the fire rate in exchange for
 * three extra rounds per magazine.
 */
using EvtaLix.Effects;

namespace EvtaLix.Cards;

public class CoeCard : BulletModCard<CoeRound>
{
    protected override void SetupGun(Gun gun, CharacterStatModifiers stats) {
        gun.attackSpeed = 2f; // attacking is half as fast
        gun.ammo = 3; // but you get 3 more bullets per magazine
    }

    protected override string GetTitle() => "Coe";
    /// <summary>
    /// The color tag is Unity rich text, so only the wrapped word is tinted in the card view.
    /// </summary>
    protected override string GetDescription() => "<color=#90D5FF>Coeeeeeee</color>";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    protected override CardInfoStat[] GetStats() =>
    [
        Stat(true, "Bullets", "+3"),
        Stat(false, "Attack speed", "-100%"),
        Stat(false, "beware.", "Nintendo,"),
    ];
}
