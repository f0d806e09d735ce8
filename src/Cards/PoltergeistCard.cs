/*
 * A card tied to the Poltergeist effect type through EffectCard, with no stat changes. Its single
 * stat line is a 5s cooldown, and nothing in this class implements the map deletion while dead
 * that the description names.
 */
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    public class PoltergeistCard : EffectCard<Poltergeist>
    {
        protected override string GetTitle() => "Poltergeist";
        protected override string GetDescription() => "Death is just a new job. While you're dead, left-click to delete a piece of the map.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[] { Stat(false, "Cooldown", "5s") };
        }
    }
}
