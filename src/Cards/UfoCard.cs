using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    /// <summary>
    /// A single-copy UFO card. It lowers gravity on the player, straightens bullets and trades
    /// health and damage for speed. On add, it registers a Ufo stacking effect and then equips the
    /// Ufo with the player's Gravity. Removal undoes these steps in reverse order.
    /// </summary>
    public class UfoCard : ZenCard
    {
        public override void SetupCard(
            CardInfo cardInfo, Gun gun, ApplyCardStats cardStats,
            CharacterStatModifiers statModifiers, Block block)
        {
            // Only one copy may be held.
            cardInfo.allowMultiple = false;
            statModifiers.gravity = 0.25f;
            // Bullet gravity is zeroed and the spawn list replaced with StraightRound, as
            // BulletModCard does, but set directly here.
            gun.gravity = 0f;
            gun.objectsToSpawn = new[] { BulletTemplates.Spawn<StraightRound>() };
            // 0.5 damage, 0.5 health and 1.2 speed match the -50%, -50% and +20% lines. The 0.25
            // player gravity has no stat line.
            gun.damage = 0.5f;
            statModifiers.health = 0.5f;
            statModifiers.movementSpeed = 1.2f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo,
            CharacterData data, HealthHandler health, Gravity gravity,
            Block block, CharacterStatModifiers characterStats)
        {
            // The stacking effect is added before Equip runs.
            StackingEffect.Add<Ufo>(player, characterStats);
            Ufo.Equip(player, gravity);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo,
            CharacterData data, HealthHandler health, Gravity gravity,
            Block block, CharacterStatModifiers characterStats)
        {
            // Unequip runs before the stacking effect is removed, the reverse of OnAddCard.
            Ufo.Unequip(player, gravity);
            StackingEffect.Remove<Ufo>(player, characterStats);
        }

        protected override string GetTitle() => "UFO";
        protected override string GetDescription() =>
            "Take me to your leader.";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;

        protected override CardThemeColor.CardThemeColorType GetTheme() =>
            CardThemeColor.CardThemeColorType.MagicPink;

        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                Stat(true, "Move speed", "+20%"),
                Stat(false, "Health", "-50%"),
                Stat(false, "Damage", "-50%")
            };
        }
    }
}
