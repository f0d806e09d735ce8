using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// Bring the Dead: block at a fallen ally's grave to raise them at half health, once per round.
public class NecromancerCard : EffectCard<Necromancer>
{
    protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        // Once per round no matter how many copies, so one copy only.
        cardInfo.allowMultiple = false;
    }

    protected override string GetTitle() => "Necromancer";
    protected override string GetDescription() => "Bring the dead back. Stand on a fallen teammate's grave and block to raise them at half health. Once per round.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;

    /// <summary>
    /// Display text only; keep it in step with Necromancer.ReviveHealth.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Revive ally", "50% HP"),
        Stat(false, "Uses", "Once per round"),
    };
}
