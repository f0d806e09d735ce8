using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// One more round of max ammo per card held.
public class HoarderCard : EffectCard<Hoarder>
{
    protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        // The effect counts cards, not copies, so a second copy would add nothing.
        cardInfo.allowMultiple = false;
    }

    protected override string GetTitle() => "Hoarder";
    protected override string GetDescription() => "Never throw anything away. Every card you hold adds a bullet to your clip.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Ammo", "+1 per card"),
    };
}
