/*
 * A bullet-modifier card: BulletModCard<T> attaches ThcRound to the player's bullets, and in
 * return the card makes the gun worse.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    // CURSE CARD: input delay, with a couple of downsides. Uncommon, PoisonGreen.
    public class THCLacedBulletsCard : BulletModCard<ThcRound>
    {
        protected override void SetupGun(Gun gun, CharacterStatModifiers stats)
        {
            // The stat row presents this 1.3 as "-30%" attack speed, and the ammo change of -1
            // below as "-1".
            gun.attackSpeed = 1.3f;
            gun.ammo = -1;
        }

        protected override string GetTitle() => "THC-Laced Bullets";
        protected override string GetDescription() => "Your hits get the enemy high: they get 0.5s of input delay for 3 seconds.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;
        protected override CardInfoStat[] GetStats() => new[] { ZenCard.Stat(true, "Input delay", "0.5s"), ZenCard.Stat(false, "Attack speed", "-30%"), ZenCard.Stat(false, "Ammo", "-1") };
    }
}
