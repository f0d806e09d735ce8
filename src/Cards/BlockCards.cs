/*
 * Defines thirteen spell cards, each a subclass of EffectCard whose type argument is the matching
 * effect type from EvtaLix.Effects. Apart from that type argument, the cards differ only in their
 * block cooldown multiplier and their card text. Each SetupStats sets block.cdMultiplier above 1,
 * so every spell makes blocking slower. The Get methods return the title, description, rarity,
 * theme colour and stat lines shown to players. The stat lines are literal strings, so the "Block
 * cooldown" percentage must be kept equal to the multiplier by hand: 1.15 is shown as "+15%".
 */
using UnboundLib.Cards;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    /// <summary>
    /// Spell cards: each one triggers its spell whenever you block.
    /// </summary>
    public class StupefyCard : EffectCard<Stupefy>
    {
        /// <summary>
        /// Stat changes go on the card's own Block component, not the player's. Only the cooldown
        /// multiplier is set here; nothing in this class sets stun time or damage.
        /// </summary>
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // A multiplier on block cooldown: 1.15 is 1 + 0.15, which the last stat entry shows as
            // "+15%". Changing one without the other makes the card text wrong.
            block.cdMultiplier = 1.15f;
        }
        protected override string GetTitle() { return "Stupefy"; }
        /// <summary>
        /// Description text only; the homing and targeting it describes are not coded in this
        /// class.
        /// </summary>
        protected override string GetDescription() { return "Every block casts a red stunning spell that homes in on the closest enemy."; }
        protected override CardInfo.Rarity GetRarity() { return CardInfo.Rarity.Uncommon; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DestructiveRed; }
        protected override CardInfoStat[] GetStats()
        {
            // By the pattern used in every card here, entries passed true are the spell's gains
            // and the entry passed false is its cost. "1s" and "15%" are display strings and are
            // not read back as numbers.
            return new CardInfoStat[] { ZenCard.Stat(true, "Stun", "1s"), ZenCard.Stat(true, "Damage", "15%"), ZenCard.Stat(false, "Block cooldown", "+15%") };
        }
    }

    public class DepulsoCard : EffectCard<Depulso>
    {
        /// <summary>
        /// Same structure as Stupefy, with a smaller cooldown penalty.
        /// </summary>
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // 1.1 shows as "+10%" in GetStats.
            block.cdMultiplier = 1.1f;
        }
        protected override string GetTitle() { return "Depulso"; }
        protected override string GetDescription() { return "Every block casts a banishing charm that homes in and blasts the enemy far away from you."; }
        protected override CardInfo.Rarity GetRarity() { return CardInfo.Rarity.Uncommon; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.ColdBlue; }
        protected override CardInfoStat[] GetStats()
        {
            // "Huge" is a word, not a value, so there is no number here to keep in step with the
            // effect.
            return new CardInfoStat[] { ZenCard.Stat(true, "Knockback", "Huge"), ZenCard.Stat(true, "Damage", "10%"), ZenCard.Stat(false, "Block cooldown", "+10%") };
        }
    }

    public class ConfundoCard : EffectCard<Confundo>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // 1.1 gives the "+10%" shown below; Confundo has no damage entry, only the confusion
            // time and the cost.
            block.cdMultiplier = 1.1f;
        }
        protected override string GetTitle() { return "Confundo"; }
        protected override string GetDescription() { return "Every block casts a confusing charm that homes in. A hit swaps their controls."; }
        protected override CardInfo.Rarity GetRarity() { return CardInfo.Rarity.Uncommon; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
        protected override CardInfoStat[] GetStats()
        {
            // Two entries instead of three, because this card lists no damage line.
            return new CardInfoStat[] { ZenCard.Stat(true, "Confusion", "2.5s"), ZenCard.Stat(false, "Block cooldown", "+10%") };
        }
    }

    public class IncendioCard : EffectCard<Incendio>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // 1.15 matches the "+15%" below, the same penalty as Stupefy and Levicorpus.
            block.cdMultiplier = 1.15f;
        }
        protected override string GetTitle() { return "Incendio"; }
        protected override string GetDescription() { return "Every block casts a fire spell that homes in and sets the enemy ablaze."; }
        protected override CardInfo.Rarity GetRarity() { return CardInfo.Rarity.Uncommon; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DestructiveRed; }
        protected override CardInfoStat[] GetStats()
        {
            // The "3s" burn time is text only; it has to be changed by hand if the effect's burn
            // length changes.
            return new CardInfoStat[] { ZenCard.Stat(true, "Burn", "3s"), ZenCard.Stat(true, "Damage", "10%"), ZenCard.Stat(false, "Block cooldown", "+15%") };
        }
    }

    public class SectumsempraCard : EffectCard<Sectumsempra>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // 1.2 is the "+20%" shown in GetStats.
            block.cdMultiplier = 1.2f;
        }
        protected override string GetTitle() { return "Sectumsempra"; }
        /// <summary>
        /// The "3 times" here and the "5% max HP" stat are separate strings; neither is checked
        /// against the effect.
        /// </summary>
        protected override string GetDescription() { return "For enemies. Every block casts a curse that homes in, slashes them 3 times and makes them bleed."; }
        protected override CardInfo.Rarity GetRarity() { return CardInfo.Rarity.Uncommon; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.EvilPurple; }
        protected override CardInfoStat[] GetStats()
        {
            // The slash damage is given as a share of max HP rather than a flat percentage of
            // damage.
            return new CardInfoStat[] { ZenCard.Stat(true, "Slashes", "5% max HP"), ZenCard.Stat(true, "Bleed", "3s"), ZenCard.Stat(false, "Block cooldown", "+20%") };
        }
    }

    public class AvadaKedavraCard : EffectCard<AvadaKedavra>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // 1.25, shown as "+25%", is tied with Protego and Imperio for the second-highest
            // penalty among these cards.
            block.cdMultiplier = 1.25f;
        }
        protected override string GetTitle() { return "Avada Kedavra"; }
        protected override string GetDescription() { return "Every block casts the killing curse."; }
        protected override CardInfo.Rarity GetRarity() { return CardInfo.Rarity.Uncommon; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.PoisonGreen; }
        protected override CardInfoStat[] GetStats()
        {
            // The damage is listed as 20% of max HP, so one cast is not a kill as written.
            return new CardInfoStat[] { ZenCard.Stat(true, "Damage", "20% max HP"), ZenCard.Stat(false, "Block cooldown", "+25%") };
        }
    }

    public class ProtegoCard : EffectCard<Protego>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Only the cooldown is changed here. The "+1.5s" block duration in the stat list is
            // not set by this class.
            block.cdMultiplier = 1.25f;
        }
        protected override string GetTitle() { return "Protego"; }
        /// <summary>
        /// The only spell card here whose description adds no cast at the enemy.
        /// </summary>
        protected override string GetDescription() { return "Your block lasts 1.5s longer: a shield charm stays on you and keeps blocking everything."; }
        protected override CardInfo.Rarity GetRarity() { return CardInfo.Rarity.Uncommon; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DefensiveBlue; }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[] { ZenCard.Stat(true, "Block duration", "+1.5s"), ZenCard.Stat(false, "Block cooldown", "+25%") };
        }
    }

    public class LevicorpusCard : EffectCard<Levicorpus>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // 1.15 gives the "+15%" shown in GetStats.
            block.cdMultiplier = 1.15f;
        }
        /// <summary>
        /// The title shown to players differs from the class and effect type names; only this
        /// string appears on the card.
        /// </summary>
        protected override string GetTitle() { return "Wingardium Leviosa"; }
        protected override string GetDescription() { return "Every block casts a homing levitation charm."; }
        protected override CardInfo.Rarity GetRarity() { return CardInfo.Rarity.Uncommon; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.ColdBlue; }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[] { ZenCard.Stat(true, "Levitation", "3s"), ZenCard.Stat(false, "Block cooldown", "+15%") };
        }
    }

    public class RictusempraCard : EffectCard<Rictusempra>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // 1.1 matches "+10%".
            block.cdMultiplier = 1.1f;
        }
        protected override string GetTitle() { return "Rictusempra"; }
        protected override string GetDescription() { return "Every block casts a homing tickling charm. They can't aim straight."; }
        protected override CardInfo.Rarity GetRarity() { return CardInfo.Rarity.Uncommon; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.TechWhite; }
        protected override CardInfoStat[] GetStats()
        {
            // "5s" is the longest duration listed among these spell cards.
            return new CardInfoStat[] { ZenCard.Stat(true, "Increased Spread", "5s"), ZenCard.Stat(false, "Block cooldown", "+10%") };
        }
    }

    public class ExpectoPatronumCard : EffectCard<ExpectoPatronum>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // 1.3, shown as "+30%", is the largest cooldown multiplier in this file.
            block.cdMultiplier = 1.3f;
        }
        protected override string GetTitle() { return "Expecto Patronum"; }
        protected override string GetDescription() { return "Every block summons a huge silver stag. It walks through walls and tramples enemies."; }
        /// <summary>
        /// The only card in this file whose rarity is not plainly Uncommon. ExtraRarity is given
        /// the name "Exotic" and CardInfo.Rarity.Rare.
        /// </summary>
        protected override CardInfo.Rarity GetRarity() { return ZenCard.ExtraRarity("Exotic", CardInfo.Rarity.Rare); }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.TechWhite; }
        protected override CardInfoStat[] GetStats()
        {
            // Two false entries: "Speed" is listed as a drawback next to the cooldown cost.
            return new CardInfoStat[] { ZenCard.Stat(true, "Trample", "Big"), ZenCard.Stat(false, "Speed", "Slow"), ZenCard.Stat(false, "Block cooldown", "+30%") };
        }
    }

    public class ImperioCard : EffectCard<Imperio>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // 1.25 gives "+25%".
            block.cdMultiplier = 1.25f;
        }
        protected override string GetTitle() { return "Imperio"; }
        protected override string GetDescription() { return "Every block casts a homing curse. Their gun turns on their own team and fires by itself (or straight up)."; }
        protected override CardInfo.Rarity GetRarity() { return CardInfo.Rarity.Uncommon; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.EvilPurple; }
        protected override CardInfoStat[] GetStats()
        {
            // The curse length is written as text and has to be updated by hand if it changes.
            return new CardInfoStat[] { ZenCard.Stat(true, "Curse", "3s"), ZenCard.Stat(false, "Block cooldown", "+25%") };
        }
    }

    public class CrucioCard : EffectCard<Crucio>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // 1.2 gives "+20%".
            block.cdMultiplier = 1.2f;
        }
        protected override string GetTitle() { return "Crucio"; }
        protected override string GetDescription() { return "Every block casts a homing curse. Red lightning drains them and they can't block."; }
        protected override CardInfo.Rarity GetRarity() { return CardInfo.Rarity.Uncommon; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DestructiveRed; }
        protected override CardInfoStat[] GetStats()
        {
            // The "No blocking" entry is listed as a gain because it hits the enemy, not the
            // caster.
            return new CardInfoStat[] { ZenCard.Stat(true, "No blocking", "3s"), ZenCard.Stat(false, "Block cooldown", "+20%") };
        }
    }

    public class OppugnoCard : EffectCard<Oppugno>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // 1.15 matches the "+15%" shown below.
            block.cdMultiplier = 1.15f;
        }
        protected override string GetTitle() { return "Oppugno"; }
        /// <summary>
        /// The count of 5 canaries appears only in this text; no stat line repeats it.
        /// </summary>
        protected override string GetDescription() { return "Every block sends a flock of 5 canaries that home in and peck the enemy."; }
        protected override CardInfo.Rarity GetRarity() { return CardInfo.Rarity.Uncommon; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
        protected override CardInfoStat[] GetStats()
        {
            // The final card's stats: one gain and the cooldown cost.
            return new CardInfoStat[] { ZenCard.Stat(true, "Canaries", "Homing"), ZenCard.Stat(false, "Block cooldown", "+15%") };
        }
    }
}
