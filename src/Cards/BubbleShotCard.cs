/*
 * Bubble Shot card: a bullet-modifier card built on BubbleRound that gives up bullet damage and
 * speed for the bubble behaviour. The card text also lists a bubbles-per-shot count.
 */
using EvtaLix.Effects;

namespace EvtaLix.Cards;

public class BubbleShotCard : BulletModCard<BubbleRound>
{
    protected override void SetupGun(Gun gun, CharacterStatModifiers stats) {
        // The setup values are multipliers: 0.4 is shown on the card as -60% damage, and 0.7 as
        // -30% bullet speed.
        gun.damage = 0.4f;
        gun.projectileSpeed = 0.7f;
    }

    protected override string GetTitle() => "Bubble Shot";
    protected override string GetDescription() => "Your bullets are now bubbles";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;

    protected override CardInfoStat[] GetStats() =>
    [
        Stat(true, "Bubbles per shot", "3"),
        Stat(false, "Damage per bubble", "-60%"),
        Stat(false , "Bullet speed", "-30%"),
    ];
}
