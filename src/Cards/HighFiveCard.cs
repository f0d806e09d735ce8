/*
 * Defines the High Five card. Its title, text, rarity, theme and stat lines are filled from the
 * HighFive constants, so the numbers shown on the card follow any change to those constants.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    public class HighFiveCard : EffectCard<HighFive>
    {
        protected override string GetTitle() => "High Five";
        protected override string GetDescription() => "Touch a teammate to high five. For 5 seconds you both heal 15 HP per second and get +25% movement and attack speed.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;
        /// <summary>
        /// The speed line turns the 1.25 multiplier into a percentage: (1.25 - 1) * 100 = 25, shown
        /// as "+25%". Heal shows "15" and cooldown shows "10s".
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            ZenCard.Stat(true, "Heal per second", HighFive.HealPerSecond.ToString("0")),
            ZenCard.Stat(true, "Move & attack speed", "+" + ((HighFive.SpeedBoost - 1f) * 100f).ToString("0") + "%"),
            ZenCard.Stat(false, "Cooldown", HighFive.Cooldown.ToString("0") + "s"),
        };
    }
}
