/*
 * Stores the stat bonuses each player earns from mini-game cards and replays them when copies are
 * re-added. Picked reserves a neutral slot per first pickup, and Won fills the newest slot and
 * applies it at once. Rebuilding and ReAdded walk the saved list so each re-added copy reapplies
 * one stored bonus, in order. Data sits in static dictionaries keyed by player and kind until
 * Clear empties them. Slot machine and blackjack cards carry a kind but do not touch this store.
 */
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    /// <summary>
    /// Holds one mini-game result. blocks and ammo are added counts rather than multipliers.
    /// </summary>
    internal struct MiniBonus
    {
        public float health, cooldown, reload; // multipliers
        public int blocks;
        public int ammo;
        /// <summary>
        /// None leaves reload at its default 0, which Apply treats like 1, so reload time is
        /// unchanged.
        /// </summary>
        public static readonly MiniBonus None = new MiniBonus { health = 1f, cooldown = 1f, blocks = 0, ammo = 0 };
    }

    internal static class MiniBonuses
    {
        /// <summary>
        /// won holds each player's ordered bonuses per kind, cursor holds the next index to replay,
        /// and lastReAdd holds the unscaled time of the latest re-add.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<long, System.Collections.Generic.List<MiniBonus>> won = new();
        private static readonly System.Collections.Generic.Dictionary<long, int> cursor = new();
        private static readonly System.Collections.Generic.Dictionary<long, float> lastReAdd = new();
        /// <summary>
        /// Packs player and kind into one key: player 2 with kind 5 gives 2*16+5 = 37. Kinds stay
        /// distinct per player only while they are below 16.
        /// </summary>
        private static long Key(Player p, int kind) => p.playerID * 16L + kind;
        /// <summary>
        /// Creates and stores an empty list on first access, so callers never receive null.
        /// </summary>
        private static System.Collections.Generic.List<MiniBonus> List(Player p, int kind)
            => won.TryGetValue(Key(p, kind), out var l) ? l : won[Key(p, kind)] = new System.Collections.Generic.List<MiniBonus>();

        public static void Clear() { won.Clear(); cursor.Clear(); lastReAdd.Clear(); }

        public static void Picked(Player p, int kind)
        {
            // The placeholder slot keeps the list length in step with the copies picked before any
            // game is won.
            List(p, kind).Add(MiniBonus.None);
        }

        /// <summary>
        /// Makes replay restart from the first saved bonus after a card is removed.
        /// </summary>
        public static void Rebuilding(Player p, int kind) { cursor[Key(p, kind)] = 0; }

        public static void ReAdded(Player p, int kind)
        {
            var key = Key(p, kind);
            // Re-adds more than 3 seconds apart start a fresh pass at index 0; a burst within 3
            // seconds walks forward through the list.
            if (!lastReAdd.TryGetValue(key, out var t) || UnityEngine.Time.unscaledTime - t > 3f) cursor[key] = 0;
            lastReAdd[key] = UnityEngine.Time.unscaledTime;
            // Example: with list [A, B], two quick re-adds apply A and then B. A third re-add in
            // the same burst finds c = 2 and applies nothing.
            cursor.TryGetValue(key, out var c);
            cursor[key] = c + 1;
            var list = List(p, kind);
            if (c < list.Count) Apply(p, list[c]);
        }

        public static void Won(Player p, int kind, MiniBonus b)
        {
            if (p == null) return;
            var list = List(p, kind);
            // The target size is the number of held cards of this kind, or 1 when currentCards is
            // null, and never below 1.
            int want = p.data.currentCards != null
                ? System.Linq.Enumerable.Count(p.data.currentCards, c => MiniGames.KindOf(c) == kind)
                : 1;
            want = Mathf.Max(1, want);
            while (list.Count > want) list.RemoveAt(list.Count - 1);
            while (list.Count < want) list.Add(MiniBonus.None);
            list[want - 1] = b;
            // Won applies the bonus immediately; ReAdded only replays the stored copy later.
            Apply(p, b);
        }

        /// <summary>
        /// Each field scales or adds to the player's current values, so applying the same bonus
        /// twice compounds.
        /// </summary>
        private static void Apply(Player p, MiniBonus b)
        {
            var data = p.data;
            if (b.health != 1f)
            {
                data.maxHealth *= b.health;
                // Current health scales by the same factor but is capped at the new max. Example:
                // max 100 to 120 with health 90 gives min(120, 108) = 108.
                data.health = Mathf.Min(data.maxHealth, data.health * b.health);
                // Calls ConfigureMassAndSize by name through HarmonyLib Traverse after the health
                // change; any exception is ignored.
                try { HarmonyLib.Traverse.Create(data.stats).Method("ConfigureMassAndSize").GetValue(); } catch { }
            }
            // Only reload values above 0 other than 1 scale reload time, and only when the player
            // has a gun.
            if (b.reload > 0f && b.reload != 1f && data.weaponHandler != null && data.weaponHandler.gun != null)
                data.weaponHandler.gun.reloadTime *= b.reload;
            if (b.ammo != 0)
            {
                var gun = data.weaponHandler != null ? data.weaponHandler.gun : null;
                var ammo = gun != null ? gun.GetComponentInChildren<GunAmmo>() : null;
                if (ammo != null)
                {
                    // don't let it go below 1
                    ammo.maxAmmo = Mathf.Max(1, ammo.maxAmmo + b.ammo);
                    // Calls ReDrawTotalBullets by name through Traverse after maxAmmo changes;
                    // failures are ignored.
                    try { HarmonyLib.Traverse.Create(ammo).Method("ReDrawTotalBullets").GetValue(); } catch { }
                }
            }
            if (data.block != null)
            {
                if (b.cooldown != 1f) data.block.cdMultiplier *= b.cooldown;
                if (b.blocks != 0) data.block.additionalBlocks += b.blocks;
            }
        }
    }

    // One win = one bonus, applied now; after a restack, each re-gift restores the next
    // bonus in the order you got them.
    public abstract class MiniGameStatCard : ZenCard, IMiniGameCard
    {
        public abstract int MiniGame { get; }
        /// <summary>
        /// A re-add replays one stored bonus. A first pickup only reserves a slot, because the
        /// bonus is unknown until Won is called.
        /// </summary>
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            if (IsReAdd()) MiniBonuses.ReAdded(player, MiniGame);
            else MiniBonuses.Picked(player, MiniGame);
        }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // rebuilt from the saved wins on the next gift
            MiniBonuses.Rebuilding(player, MiniGame);
        }
    }

    /// <summary>
    /// The stat cards here use kinds 1, 2, 4 and 5; the slot machine and blackjack cards use 3 and
    /// 6.
    /// </summary>
    public class BenchPressCard : MiniGameStatCard
    {
        public override int MiniGame => 1;
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            AllowReAdd(cardInfo);
            // The pickup cost is 0.9 health, the -10% row; the gains come later through Won.
            statModifiers.health = 0.9f;
        }
        protected override string GetTitle() => "Bench Press";
        protected override string GetDescription() => "Mash to bench press for 5 seconds. Every rep gives +20% max health.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
        protected override CardInfoStat[] GetStats() => new[] { Stat(false, "Health", "-10%") };
    }

    public class StackUpCard : MiniGameStatCard
    {
        public override int MiniGame => 2;
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            AllowReAdd(cardInfo);
            block.cdMultiplier = 1.15f;
        }
        protected override string GetTitle() => "Stack Up";
        protected override string GetDescription() => "Stack the blocks as high as you can. Every line lowers your block cooldown. 10+ lines gives an extra block.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
        protected override CardInfoStat[] GetStats() => new[] { Stat(false, "Block cooldown", "+15%") };
    }

    public class ShootingGalleryCard : MiniGameStatCard
    {
        public override int MiniGame => 4;
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            AllowReAdd(cardInfo);
            gun.reloadTime = 1.15f;
        }
        protected override string GetTitle() => "Shooting Gallery";
        protected override string GetDescription() => "Click the targets for 6 seconds. Every hit gives +1 ammo.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.NatureBrown;
        protected override CardInfoStat[] GetStats() => new[] { Stat(false, "Reload speed", "-15%") };
    }

    public class ActiveReloadCard : MiniGameStatCard
    {
        public override int MiniGame => 5;
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            AllowReAdd(cardInfo);
            gun.ammo = -1;
        }
        protected override string GetTitle() => "Active Reload";
        protected override string GetDescription() => "Stop the marker in the white zone. Every perfect reload gives +6% reload speed.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
        protected override CardInfoStat[] GetStats() => new[] { Stat(false, "Ammo", "-1") };
    }

    /// <summary>
    /// Implements IMiniGameCard directly instead of MiniGameStatCard, so no MiniBonuses bookkeeping
    /// runs and re-adds are not enabled.
    /// </summary>
    public class SlotMachineCard : ZenCard, IMiniGameCard
    {
        public int MiniGame => 3;
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
        }
        protected override string GetTitle() => "Slot Machine";
        protected override string GetDescription() => "Play the slot machine. 2 of a kind = Rare. 3 of a kind = Exotic. 7 7 7 = Legendary. Loss = 1 Common & 1 Uncommon.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
        /// <summary>
        /// A single-space label and value give a stat row with no visible text.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] { Stat(true, " ", " ") };
    }

    // beat the dealer at 21 -> a Legendary; lose (or tie) -> an Uncommon
    public class BlackjackCard : ZenCard, IMiniGameCard
    {
        public int MiniGame => 6;
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
        }
        protected override string GetTitle() => "Blackjack";
        protected override string GetDescription() => "Play blackjack against the dealer. Win = random Legendary. Lose or tie = random Uncommon.";
        protected override CardInfo.Rarity GetRarity() => ExtraRarity("Exotic", CardInfo.Rarity.Rare);
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.NatureBrown;
        protected override CardInfoStat[] GetStats() => new[] { Stat(true, " ", " ") };
    }
}
