/*
 * A card built on BulletModCard with CursedRound as its type argument. Its own members give only
 * display data: the title, a description naming 2 seconds, Rare rarity, the purple theme and two
 * stat lines.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

public class CursedGunCard : BulletModCard<CursedRound>
{
    protected override string GetTitle() => "Cursed Gun";
    protected override string GetDescription() => "Your hits curse the enemy's gun: their aim is reversed for 2 seconds.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;

    /// <summary>
    /// Display text only; keep it in step with CursedGun.Duration and CursedGun.Lockout.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Reversed aim", "2s"),
        Stat(false, "Cooldown", "3s"),
    };
}
