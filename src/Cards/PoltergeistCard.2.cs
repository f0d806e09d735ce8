/*
 * Declares a rare, purple-themed effect card bound to the Poltergeist effect. It sets no stats and
 * only supplies the card's title, description, rarity, theme and a single cooldown stat line.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

/// <summary>
/// While dead, left-click deletes pieces of the map.
/// </summary>
public class PoltergeistCard : EffectCard<Poltergeist>
{
    protected override string GetTitle() => "Poltergeist";

    protected override string GetDescription()
        => "Death is just a new job. While you're dead, left-click to delete a piece of the map.";

    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;

    protected override CardThemeColor.CardThemeColorType GetTheme()
        => CardThemeColor.CardThemeColorType.EvilPurple;

    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(false, "Cooldown", "5s"),
    };
}
