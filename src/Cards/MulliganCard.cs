using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// Take another pick from a fresh hand after this one.
public class MulliganCard : ZenCard
{
    public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        cardInfo.allowMultiple = true;
        // Needed for the IsReAdd check in OnAddCard.
        AllowReAdd(cardInfo);
    }

    public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
    {
        // Returning on a re-add keeps one pick to one extra pick.
        if (IsReAdd()) return;
        // No rarity: the extra hand is an ordinary one.
        Mulligan.Add(player);
    }

    protected override string GetTitle() => "Mulligan";
    protected override string GetDescription() => "Don't like your hand? Take another pick from a fresh one.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Extra pick", "+1"),
    };
}
