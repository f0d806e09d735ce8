/*
 * Declares a rare effect card bound to the Karen effect. Because no stats are set here, all of its
 * gameplay comes from the effect type, and this class only fills in the card face.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

/// <summary>
/// Block to summon a kamikaze Karen that explodes after a short fuse.
/// </summary>
public class KarenCard : EffectCard<Karen>
{
    protected override string GetTitle() => "Karen";

    protected override string GetDescription()
        => "Block to summon a kamikaze Karen. She explodes for 25% of max " +
           "HP. She wants the manager.";

    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;

    protected override CardThemeColor.CardThemeColorType GetTheme()
        => CardThemeColor.CardThemeColorType.FirepowerYellow;

    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true,  "Fuse",     "1s"),
        Stat(false, "Cooldown", "10s"),
    };
}
