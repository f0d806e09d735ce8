/*
 * Mama's Boy card: an EffectCard for the MamasBoy effect, which the text describes as healing near
 * a teammate, with a smaller heal when alone. Its setup only lowers health.
 */
using UnboundLib;
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

public class MamasBoyCard : EffectCard<MamasBoy>
{
    protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        // 0.8 is the -20% health line. The HP/s heal rates appear only in the stat text.
        statModifiers.health = 0.8f;
    }

    protected override string GetTitle() => "Mama's Boy";
    protected override string GetDescription() => "Stick close to your teammate and heal. No teammate? Mama still loves you a little.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;
    protected override CardInfoStat[] GetStats() =>
    [
        Stat(true, "Near teammate", "+15 HP/s"),
        Stat(true, "No teammate", "+5 HP/s"),
        Stat(false, "Health", "-20%"),
    ];
}
