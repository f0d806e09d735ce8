/*
 * Flick card: an EffectCard for the Flick effect, which the card text says is driven by middle
 * mouse. It can only be taken once, and it costs health and reload time.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// Middle mouse: spawns a hand
// Press again: it flicks
public class FlickCard : EffectCard<Flick>
{
    protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block) {
        // Setting allowMultiple to false keeps a second copy from being offered. Health 0.85 and
        // reload 1.15 match the -15% and +15% lines.
        cardInfo.allowMultiple = false;
        statModifiers.health = 0.85f;
        gun.reloadTime = 1.15f;
    }

    protected override string GetTitle() => "Flick";
    protected override string GetDescription() => "Middle mouse to spawn a hand. Middle mouse click again to flick.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    protected override CardInfoStat[] GetStats() =>
    [
        Stat(true, "Knockback", "Flick"),
        Stat(false, "Health", "-15%"),
        Stat(false, "Reload time", "+15%"),
        Stat(false , "Cooldown" , "10s" ),
    ];
}
