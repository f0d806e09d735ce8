/*
 * Declares a rare, yellow-themed effect card for the Momo effect. It sets no stats itself and
 * provides only the text, rarity, theme and two display stats, and its description embeds a
 * rich-text colour tag.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

/// <summary>
/// Block to momo: monkey-strength knockback.
/// </summary>
public class MomoCard : EffectCard<Momo>
{
    protected override string GetTitle() => "Momo";

    protected override string GetDescription()
        => "OOH OOH AH AHH! Monke see. Monke do. " +
           "<color=#ff5c57>Monke yeet.</color>";

    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;

    protected override CardThemeColor.CardThemeColorType GetTheme()
        => CardThemeColor.CardThemeColorType.FirepowerYellow;

    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true,  "Knockback", "Monkey"),
        Stat(false, "Cooldown",  "10s"),
    };
}
