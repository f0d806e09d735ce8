using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// Block to fire a drill shot that bores through walls.
public class BreacherCard : EffectCard<Breacher>
{
    protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        // Fires on every block, so one copy only.
        cardInfo.allowMultiple = false;
    }

    protected override string GetTitle() => "Breacher";
    protected override string GetDescription() => "Block to fire a drill shot that carves through walls and knocks back anyone it hits.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Drill damage", "100% of gun"),
        Stat(true, "Walls", "Drills through"),
    };
}
