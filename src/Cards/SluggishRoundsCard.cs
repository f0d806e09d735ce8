/*
 * Sluggish Rounds card: a SluggishRound bullet-modifier card that adds one bounce and lowers
 * damage and bullet speed. Slowing on bounce and sliming on hit are described in its text.
 */
using EvtaLix.Effects;

namespace EvtaLix.Cards;

public class SluggishRoundsCard : BulletModCard<SluggishRound>
{
    protected override void SetupGun(Gun gun, CharacterStatModifiers stats)
    {
        // Debuff the bullets themselves: lower damage, slower projectile
        gun.damage = 0.8f;
        // Setting both damage and speed to 0.8 gives the two -20% lines. reflects is added rather
        // than multiplied, which is why the card shows +1 bounce.
        gun.projectileSpeed = 0.8f;

        // Starts with one bounce... cute and painful
        gun.reflects = 1;
    }

    protected override string GetTitle() => "Sluggish Rounds";
    protected override string GetDescription() => "Bullets slow on bounce and slime enemies on hit.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;
    protected override CardInfoStat[] GetStats() =>
    [
        Stat(true, "Bounce", "+1"),
        Stat(false, "Damage", "-20%"),
        Stat(false, "Bullet speed", "-20%"),
    ];
}
