/*
 * Defines six cards, each binding a behavior type through EffectCard<T> or BulletModCard<T> and
 * adjusting stats in SetupGun or SetupStats. Every one asks ExtraRarity for "Epic", with Rare as
 * the fallback. The Stat rows and descriptions are display text only; the durations, cooldowns and
 * percentages they quote for the abilities are not set in this file.
 */
using UnboundLib.Cards;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    /// <summary>
    /// The on-hit puppet behavior comes from CopycatRound through the BulletModCard&lt;T&gt; base;
    /// this class only sets gun penalties and text.
    /// </summary>
    public class CopycatCurseCard : BulletModCard<CopycatRound>
    {
        protected override void SetupGun(Gun gun, CharacterStatModifiers stats)
        {
            // Damage 0.85 and attack speed 1.2 line up with the -15% damage and -20% attack speed
            // rows in GetStats.
            gun.damage = 0.85f;
            gun.attackSpeed = 1.2f;
        }
        protected override string GetTitle() => "Copycat Curse";
        protected override string GetDescription() => "Your hits turn the enemy into your puppet: they copy your movement. They can still aim, shoot and block.";
        protected override CardInfo.Rarity GetRarity() => ExtraRarity("Epic", CardInfo.Rarity.Rare);
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;
        protected override CardInfoStat[] GetStats() => new[] { Stat(true, "Puppet", "3s"), Stat(false, "Cooldown", "5s"), Stat(false, "Damage", "-15%"), Stat(false, "Attack speed", "-20%") };
    }

    public class BlinkCard : EffectCard<Blink>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Multiplies block cooldown by 1.2, the +20% row; the teleport itself lives in Blink.
            block.cdMultiplier = 1.2f;
        }
        protected override string GetTitle() => "Blink";
        protected override string GetDescription() => "Block to teleport behind the closest enemy. 1.5s later you teleport back to where you were.";
        protected override CardInfo.Rarity GetRarity() => ExtraRarity("Epic", CardInfo.Rarity.Rare);
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
        protected override CardInfoStat[] GetStats() => new[] { Stat(true, "Teleport", "1.5s"), Stat(false, "Block cooldown", "+20%") };
    }

    /// <summary>
    /// The ghost flight comes from PhaseWalk; the card only trades health for it.
    /// </summary>
    public class PhaseWalkCard : EffectCard<PhaseWalk>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Health 0.85 is the -15% health row.
            statModifiers.health = 0.85f;
        }
        protected override string GetTitle() => "Phase Walk";
        protected override string GetDescription() => "Block to turn into a ghost for 1s: fly in any direction straight through walls, floors and ceilings.";
        protected override CardInfo.Rarity GetRarity() => ExtraRarity("Epic", CardInfo.Rarity.Rare);
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
        protected override CardInfoStat[] GetStats() => new[] { Stat(true, "Ghost", "1s"), Stat(false, "Cooldown", "3s"), Stat(false, "Health", "-15%") };
    }

    public class LockOnCard : BulletModCard<LockOnRound>
    {
        protected override void SetupGun(Gun gun, CharacterStatModifiers stats)
        {
            gun.damage = 0.85f;
        }
        /// <summary>
        /// Registers a stacking LockOn effect on add, and OnRemoveCard removes the same type, so
        /// the two calls must change together.
        /// </summary>
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
            => StackingEffect.Add<LockOn>(player, characterStats);
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
            => StackingEffect.Remove<LockOn>(player, characterStats);
        protected override string GetTitle() => "Lock-On";
        /// <summary>
        /// The 1s lock time and 3 homing shots are described here but are not configured by this
        /// class.
        /// </summary>
        protected override string GetDescription() => "Keep your crosshair on an enemy for 1s to lock on. Your next 3 shots home in on them.";
        protected override CardInfo.Rarity GetRarity() => ExtraRarity("Epic", CardInfo.Rarity.Rare);
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
        protected override CardInfoStat[] GetStats() => new[] { Stat(true, "Homing shots", "3"), Stat(false, "Damage", "-15%") };
    }

    public class PersonalSpaceCard : EffectCard<PersonalSpace>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // This effect card's SetupStats lowers gun damage (0.8, the -20% row), not health or
            // block stats.
            gun.damage = 0.8f;
        }
        protected override string GetTitle() => "Personal Space";
        protected override string GetDescription() => "Enemies that get close to you take 5% of their max HP every second.";
        protected override CardInfo.Rarity GetRarity() => ExtraRarity("Epic", CardInfo.Rarity.Rare);
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
        protected override CardInfoStat[] GetStats() => new[] { Stat(true, "Damage", "5% max HP/s"), Stat(false, "Damage", "-20%") };
    }

    public class BlackSunCard : EffectCard<BlackSun>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // A 1.3 cooldown multiplier is the +30% block cooldown row; the drifting sun is driven
            // by BlackSun.
            block.cdMultiplier = 1.3f;
        }
        protected override string GetTitle() => "Black Sun";
        protected override string GetDescription() => "Block to summon a black sun. It drifts toward the closest enemy for 6s and burns everyone near it.";
        protected override CardInfo.Rarity GetRarity() => ExtraRarity("Epic", CardInfo.Rarity.Rare);
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
        /// <summary>
        /// The burn figure of 10% max HP/s is text only; this class sets no burn value.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] { Stat(true, "Burn", "10% max HP/s"), Stat(false, "Block cooldown", "+30%") };
    }
}
