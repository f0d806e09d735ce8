/*
 * Turns the gun's shots into paper-plane rounds on a stackable uncommon card. The spawn list
 * becomes the single PaperPlaneRound template from BulletTemplates, and damage is scaled up
 * slightly. Flight behaviour belongs to the PaperPlaneRound type, not to this class.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

/// <summary>
/// Paper plane bullets: +15 % damage, −45 % bullet speed.
/// </summary>
public class PaperAirplaneCard : ZenCard
{
    public override void SetupCard(CardInfo cardInfo, Gun gun,
        ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        cardInfo.allowMultiple = true;
        // Replaces the spawn list with a one-element array holding only the paper-plane round.
        gun.objectsToSpawn = new[] { BulletTemplates.Spawn<PaperPlaneRound>() };
        // Read as a multiplier, so 1.15 matches the +15% damage line.
        gun.damage = 1.15f;
    }

    protected override string GetTitle() => "Paper Airplane";

    protected override string GetDescription()
        => "Your bullets become paper planes: slow, gliding, curving toward " +
           "enemies and doing the occasional loop-the-loop.";

    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

    protected override CardThemeColor.CardThemeColorType GetTheme()
        => CardThemeColor.CardThemeColorType.TechWhite;

    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true,  "Damage",       "+15%"),
        Stat(false, "Bullet speed", "-45%"),
    };
}
