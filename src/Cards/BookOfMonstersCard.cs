using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// Block to let loose a biting book that hops at the nearest enemy.
public class BookOfMonstersCard : EffectCard<BookOfMonsters>
{
    protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        // No cooldown of its own, so a second copy would add nothing.
        cardInfo.allowMultiple = false;
    }

    protected override string GetTitle() => "Book of Monsters";
    protected override string GetDescription() => "Block to let loose a biting book that hops after the nearest enemy. It soaks up enemy shots on the way.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Bite damage", "50"),
        Stat(true, "Books", "Max " + BookOfMonsters.MaxBooks),
    };
}
