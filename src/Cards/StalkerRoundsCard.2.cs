/*
 * Declares a stackable uncommon card that replaces the gun's spawn list with the StalkerRound
 * template. The round's miss-and-retarget behaviour lives in that type, not here.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

/// <summary>
/// Misses hover, then retarget the nearest enemy.
/// </summary>
public class StalkerRoundsCard : ZenCard
{
    public override void SetupCard(CardInfo cardInfo, Gun gun,
        ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        cardInfo.allowMultiple = true;
        // A one-element array holding only the stalker round.
        gun.objectsToSpawn = new[] { BulletTemplates.Spawn<StalkerRound>() };
    }

    protected override string GetTitle() => "Stalker Rounds";

    protected override string GetDescription()
        => "Bullets that miss stop in mid-air, stare for a second, then fire " +
           "themselves at the nearest enemy.";

    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

    protected override CardThemeColor.CardThemeColorType GetTheme()
        => CardThemeColor.CardThemeColorType.EvilPurple;

    /// <summary>
    /// An empty array, so the card face lists no stats.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new CardInfoStat[0];
}
