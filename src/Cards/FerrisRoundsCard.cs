using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// Each bullet is the hub of a turning wheel of bolts.
public class FerrisRoundsCard : BulletModCard<FerrisRound>
{
    protected override string GetTitle() => "Ferris Rounds";
    protected override string GetDescription() => "Each bullet flies straight as the hub of a spinning wheel of 3 bolts.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;

    /// <summary>
    /// Display text only; keep it in step with FerrisRound.Riders and RiderDamage.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Wheel bolts", "+" + FerrisRound.Riders),
        Stat(true, "Bolt damage", "45%"),
    };
}
