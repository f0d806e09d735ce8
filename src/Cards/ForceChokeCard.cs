/*
 * Defines the Force Choke card, which attaches the ForceChoke effect through EffectCard and
 * supplies its title, description, rarity, theme colour and stat lines for display.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// Choke them with awesome powers.
public class ForceChokeCard : EffectCard<ForceChoke>
{
    protected override string GetTitle() => "Force Choke";
    /// <summary>
    /// The description names block as the trigger, so no configured key is put into this text.
    /// </summary>
    protected override string GetDescription() => "Block to seize the nearest enemy with the Force: lift them, drain their life and silence them, then toss them away.";
    protected override CardInfo.Rarity GetRarity() => ExtraRarity("Epic", CardInfo.Rarity.Rare);
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;

    /// <summary>
    /// Display text only; keep it in step with ForceChoke's constants.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Choke", "1.5s"),
        Stat(true, "Drain", "14% of their max HP"),
        Stat(true, "Range", "16"),
        Stat(false, "Cooldown", "5s"),
    };
}
