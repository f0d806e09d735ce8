using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    /// <summary>
    /// A stackable card that shortens block cooldown and gives the block changes to BlockThief.
    /// Adding a copy calls BlockThief.Steal for the holder, and removing one calls BlockThief.Undo.
    /// The displayed title differs from the class name.
    /// </summary>
    public class ThxForBlockCard : ZenCard
    {
        public override void SetupCard(
            CardInfo cardInfo, Gun gun, ApplyCardStats cardStats,
            CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            // 0.75 pairs with the -25% block cooldown line.
            block.cdMultiplier = 0.75f;
        }

        public override void OnAddCard(
            Player player, Gun gun, GunAmmo gunAmmo,
            CharacterData data, HealthHandler health, Gravity gravity,
            Block block, CharacterStatModifiers characterStats)
        {
            // Who loses a block, and the fallback when nobody has one, are decided inside
            // BlockThief.Steal. The description states what it does.
            BlockThief.Steal(player);
        }

        public override void OnRemoveCard(
            Player player, Gun gun, GunAmmo gunAmmo,
            CharacterData data, HealthHandler health, Gravity gravity,
            Block block, CharacterStatModifiers characterStats)
        {
            // Undo is the mirror of Steal and is called once for each removed copy.
            BlockThief.Undo(player);
        }

        protected override string GetTitle() => "Block Heist";

        protected override string GetDescription() =>
            "Steal an extra block from a random opponent who has one. " +
            "If nobody does, you just get one.";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;

        protected override CardThemeColor.CardThemeColorType GetTheme() =>
            CardThemeColor.CardThemeColorType.EvilPurple;

        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                Stat(true, "Block", "+1 (stolen)"),
                Stat(true, "Block cooldown", "-25%")
            };
        }
    }
}
