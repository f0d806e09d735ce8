using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// Block to send a chicken charging out; it pecks the first enemy it reaches and yeets them.
public class ChimkenCard : EffectCard<Chimken>
{
    protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        // One runner per block, so one copy only.
        cardInfo.allowMultiple = false;
    }

    protected override string GetTitle() => "Chimken";
    protected override string GetDescription() => "Block to send a chicken charging where you aim. It hunts down the nearest enemy, pecks them and yeets them into the air.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;

    /// <summary>
    /// Display text only; keep it in step with Chimken.HpFrac.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Peck damage", "20% of their max HP"),
        Stat(true, "Yeet", "Yes"),
    };
}
