using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// Bullets go straight, then turn up or down onto an enemy they pass.
public class ElevatorRoundsCard : BulletModCard<ElevatorRound>
{
    protected override string GetTitle() => "Elevator Rounds";
    protected override string GetDescription() => "Your bullets fly straight until they pass over or under an enemy, then take the elevator straight up or down to them.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;

    /// <summary>
    /// Display text only; ElevatorRound.ElevatorSpeed 0.675 is the "-32%".
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Shots", "Straight"),
        Stat(true, "Turns", "Onto enemies"),
        Stat(false, "Speed after turning", "-32%"),
    };
}
