/*
 * A stackable card that trades damage for health and hands extra ammo to AmmoGamble. Every copy
 * added calls AmmoGamble.Add and every copy removed calls AmmoGamble.Remove with the same player
 * and GunAmmo, so the two calls stay paired per copy.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    public class AmmoGamblingCard : ZenCard
    {
        public override void SetupCard(
            CardInfo cardInfo, Gun gun, ApplyCardStats cardStats,
            CharacterStatModifiers statModifiers, Block block)
        {
            // Several copies may be held, and each one runs its own Add and Remove.
            cardInfo.allowMultiple = true;
            // 0.85 here and 1.15 below pair with the -15% damage and +15% health lines in
            // GetStats.
            gun.damage = 0.85f;
            statModifiers.health = 1.15f;
        }

        public override void OnAddCard(
            Player player, Gun gun, GunAmmo gunAmmo,
            CharacterData data, HealthHandler health, Gravity gravity,
            Block block, CharacterStatModifiers characterStats)
        {
            AmmoGamble.Add(player, gunAmmo);
        }

        public override void OnRemoveCard(
            Player player, Gun gun, GunAmmo gunAmmo,
            CharacterData data, HealthHandler health, Gravity gravity,
            Block block, CharacterStatModifiers characterStats)
        {
            AmmoGamble.Remove(player, gunAmmo);
        }

        protected override string GetTitle() => "Ammo Gambling";

        protected override string GetDescription() =>
            "Let it ride. You get a random 3 to 10 extra bullets.";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

        protected override CardThemeColor.CardThemeColorType GetTheme() =>
            CardThemeColor.CardThemeColorType.FirepowerYellow;

        protected override CardInfoStat[] GetStats()
        {
            // The "+3 to +10" ammo text is fixed here.
            return new[]
            {
                Stat(true, "Ammo", "+3 to +10"),
                Stat(true, "Health", "+15%"),
                Stat(false, "Damage", "-15%")
            };
        }
    }
}
