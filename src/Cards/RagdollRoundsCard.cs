/*
 * A card built on BulletModCard with RagdollRound as its type argument. This class supplies only
 * the title, description, Uncommon rarity, yellow theme and one stat line.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

public class RagdollRoundsCard : BulletModCard<RagdollRound>
{
    protected override string GetTitle() => "Ragdoll Rounds";
    protected override string GetDescription() => "Your hits turn the enemy into a ragdoll that bounces off in a random direction, twice.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Ragdoll bounces", "2"),
    };
}
