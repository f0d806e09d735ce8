using EvtaLix.Core;

namespace EvtaLix.Cards;

/// <summary>
/// +50 % move speed and a little more attack speed in exchange for being
/// smaller and squishier.
/// </summary>
public class GottaGoFastCard : ZenCard
{
    /// <summary>
    /// Uses SetupCard directly rather than an effect base, because the card adds no component, only
    /// stat multipliers.
    /// </summary>
    public override void SetupCard(CardInfo cardInfo, Gun gun,
        ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        // Copies stack multiplicatively, e.g. two copies give 2.25× speed, 0.5625 size and 0.5625
        // health.
        cardInfo.allowMultiple = true;

        statModifiers.movementSpeed = 1.5f;
        statModifiers.sizeMultiplier = 0.75f;
        // Health 0.75 is the displayed "-25%" drawback.
        statModifiers.health = 0.75f;

        // attackSpeed is a multiplier on the cooldown between shots.
        gun.attackSpeed = 0.85f;
    }

    protected override string GetTitle() => "Gotta Go Fast";

    protected override string GetDescription()
        => "Zoom zoom. Smaller, faster, squishier.";

    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;

    protected override CardThemeColor.CardThemeColorType GetTheme()
        => CardThemeColor.CardThemeColorType.MagicPink;

    /// <summary>
    /// Attack speed is shown as "+15%" because the 0.85 cooldown multiplier shortens time between
    /// shots.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true,  "Move speed",   "+50%"),
        Stat(true,  "Attack speed", "+15%"),
        Stat(true,  "Size",         "-25%"),
        Stat(false, "Health",       "-25%"),
    };
}
