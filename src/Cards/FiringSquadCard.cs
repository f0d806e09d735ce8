using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// Bullets fired together line up side by side (Formation, Effects/Formation.cs).
// Formation needs two bullets for a row, but nothing says this card adds any, so it adds none.
public class FiringSquadCard : BulletModCard<FiringSquadRound>
{
    protected override string GetTitle() => "Firing Squad";
    protected override string GetDescription() => "Ready, aim, fire! Bullets you fire together line up side by side and fly as one row.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Formation", "Side by side"),
    };
}
