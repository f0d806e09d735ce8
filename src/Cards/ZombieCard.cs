using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

/// <summary>
/// −25 % health, −25 % move speed, and on death clawing out of the grave at
/// 25 % max health after the delay — once per point, only if a teammate is
/// still alive.
/// </summary>
public class ZombieCard : EffectCard<Zombie>
{
    protected override void SetupStats(CardInfo cardInfo, Gun gun,
        ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        // Both drawbacks are multipliers applied per copy; the revive itself comes from the effect
        // type.
        statModifiers.health = 0.75f;
        statModifiers.movementSpeed = 0.75f;
    }

    protected override string GetTitle() => "Zombie";

    /// <summary>
    /// The 3-second delay and 25 % revive health are stated as text only; the timing lives in the
    /// effect.
    /// </summary>
    protected override string GetDescription()
        => "Once per point, if a teammate is still alive, you claw your way " +
           "out of the grave 3 seconds after dying.";

    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;

    protected override CardThemeColor.CardThemeColorType GetTheme()
        => CardThemeColor.CardThemeColorType.PoisonGreen;

    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true,  "Revive",        "Once per point"),
        Stat(true,  "Revive health", "25%"),
        Stat(false, "Health",        "-25%"),
        Stat(false, "Move speed",    "-25%"),
    };
}
