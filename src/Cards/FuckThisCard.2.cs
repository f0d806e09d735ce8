/*
 * Builds a stackable rare card that acts on every player when it is added, including the one who
 * picked it. It walks the PlayerManager player list and sets each gun's reflects count to 0 and
 * each player's stats.secondsToTakeDamageOver to 0.
 */
using EvtaLix.Core;

namespace EvtaLix.Cards;

/// <summary>
/// Flip the table: every player's gun bounces and damage-over-time are reset
/// to zero.
/// </summary>
public class FuckThisCard : ZenCard
{
    public override void SetupCard(CardInfo cardInfo, Gun gun,
        ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        // Allowing duplicates means the card can be taken again, and each copy repeats the reset.
        cardInfo.allowMultiple = true;
    }

    public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo,
        CharacterData data, HealthHandler health, Gravity gravity,
        Block block, CharacterStatModifiers characterStats)
    {
        // Global, so everyone — not just whoever picked the card.
        foreach (var p in PlayerManager.instance.players)
        {
            // A null entry or a player without data is skipped, so one missing entry does not stop
            // the reset for the remaining players.
            if (p == null || p.data == null) continue;

            // Both the handler and the gun are checked, so a player lacking either is left with
            // their bounces but still gets the decay reset below.
            if (p.data.weaponHandler != null && p.data.weaponHandler.gun != null)
                p.data.weaponHandler.gun.reflects = 0;

            // Zeroing this duration is the "decay" half of the reset named in the stat lines.
            if (p.data.stats != null)
                p.data.stats.secondsToTakeDamageOver = 0f;
        }
    }

    protected override string GetTitle() => "Fuck This";

    protected override string GetDescription()
        => "Flip the table. EVERYONE's bounces and decay go back to 0. Yours too.";

    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;

    protected override CardThemeColor.CardThemeColorType GetTheme()
        => CardThemeColor.CardThemeColorType.DestructiveRed;

    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(false, "Everyone's bounces", "Reset"),
        Stat(false, "Everyone's decay", "Reset"),
    };
}
