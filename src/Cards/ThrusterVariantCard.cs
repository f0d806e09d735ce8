/*
 * Defines an abstract, stackable Uncommon thruster card and two concrete cards that differ only in
 * mode, title and description. Each add registers the subclass's ThrustMode against the player's
 * gun in ThrusterVariants. Each remove unregisters that same gun and mode pair. Adds and removes
 * must therefore stay paired for the gun's registered modes to match the cards held.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    // Each copy adds another variant.
    public abstract class ThrusterVariantCard : ZenCard
    {
        /// <summary>
        /// Supplied by each subclass and read in both OnAddCard and OnRemoveCard. It must return
        /// the same value each time, so a removal undoes exactly its add.
        /// </summary>
        protected abstract ThrustMode Mode { get; }

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;

            // A flat 0.25 s added to reload time, the one stat line that every variant shares.
            gun.reloadTimeAdd = 0.25f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            ThrusterVariants.Add(gun, Mode);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            ThrusterVariants.Remove(gun, Mode);
        }

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[] { Stat(false, "Reload time", "+0.25s") };
        }
    }

    /// <summary>
    /// Uses the TowardShooter mode, which its description calls pulling targets towards you.
    /// </summary>
    public class ReverseThrusterCard : ThrusterVariantCard
    {
        protected override ThrustMode Mode => ThrustMode.TowardShooter;

        protected override string GetTitle() => "Reverse Thruster";

        protected override string GetDescription() => "Bullets have thrusters that pull targets towards you";
    }

    /// <summary>
    /// Uses the Down mode; rarity, theme, stats, stacking and the reload penalty all come from the
    /// base class.
    /// </summary>
    public class DownThrusterCard : ThrusterVariantCard
    {
        protected override ThrustMode Mode => ThrustMode.Down;

        protected override string GetTitle() => "Down Thruster";

        protected override string GetDescription() => "Bullets have thrusters that push targets down";
    }
}
