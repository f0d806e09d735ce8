using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// Lob a bouncing banana; press again to split it into three little ones.
public class BananaBombCard : EffectCard<BananaBomb>
{
    protected override string GetTitle() => "Banana Bomb";
    protected override string GetDescription() => $"Press {Plugin.BananaKey.Value} to lob a bouncing banana. Press {Plugin.BananaKey.Value} again to split it into three little ones.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;

    /// <summary>
    /// Display text only; the numbers are BananaBomb's BigDamage, MiniDamage and CooldownSeconds.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Banana damage", "60"),
        Stat(true, "Split", "3 x 35"),
        Stat(false, "Cooldown", "8s"),
    };
}
