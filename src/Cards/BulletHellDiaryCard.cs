/*
 * Defines the card that grants the BulletHellDiary effect. Each shot from the gun spawns a
 * DiaryInk object, and that object records the ghost lines. The stat lines read the line cap and
 * cooldown from the effect's constants, so the card text matches them.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    public class BulletHellDiaryCard : EffectCard<BulletHellDiary>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats,
            CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            // Assigning a new array replaces whatever spawn objects the gun held, leaving DiaryInk
            // as the only one.
            gun.objectsToSpawn = new[] { BulletTemplates.Spawn<DiaryInk>() };
        }

        protected override string GetTitle() => "Bullet Hell Diary";

        protected override string GetDescription() =>
            "Every bullet you fire leaves a faint ghost line. Block to fire every ghost line again, all at once. "
            + "Each ghost shot deals 35% of your bullet damage.";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;

        protected override CardInfoStat[] GetStats()
        {
            // The (int) cast truncates the cooldown, so 10f is shown as 10s.
            return new[]
            {
                ZenCard.Stat(true, "Ghost lines", $"Up to {BulletHellDiary.MaxEntries}"),
                ZenCard.Stat(false, "Cooldown", $"{(int)BulletHellDiary.CooldownSeconds}s")
            };
        }
    }
}
