using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// Drop a turret that echoes your shots.
public class TurretBuddyCard : EffectCard<TurretBuddy>
{
    protected override string GetTitle() => "Turret Buddy";
    protected override string GetDescription() => $"Press {Plugin.TurretKey.Value} to drop a turret under you. It fires whenever you do, at your aim.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;

    /// <summary>
    /// Display text only; keep it in step with TurretBuddy.DamageFactor and its cooldown.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Turret damage", "50% of gun"),
        Stat(false, "Turrets", "1 at a time"),
        Stat(false, "Cooldown", "5s"),
    };
}
