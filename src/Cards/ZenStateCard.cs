/*
 * Zen State card: a single-copy EffectCard for the ZenState effect, which is described as healing
 * after standing still for 1.5s and coming back lighter and faster after death. Its setup grants
 * the health and revive shown on the card.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// Stand still for 1.5 seconds to enter a state of inner peace and heal
// Respawns you as a buffed soul
public class ZenStateCard : EffectCard<ZenState>
{
    protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        cardInfo.allowMultiple = false;
        // Health 1.5 is a multiplier, shown as +50%. respawns is added rather than multiplied, so
        // the card gives one extra revive.
        statModifiers.health = 1.5f;
        statModifiers.respawns = 1;
    }

    protected override string GetTitle() => "Zen State";
    protected override string GetDescription() => "Stand still for 1.5s to find your inner peace and heal. Come back from death lighter and faster.";
    protected override CardInfo.Rarity GetRarity() => ExtraRarity( "Epic" , CardInfo.Rarity.Rare );
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    protected override CardInfoStat[] GetStats() => [
        Stat( true , "Health" , "+50%" ),
        Stat( true , "Revive" , "+1" )
    ];
}
