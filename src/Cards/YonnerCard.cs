/*
 * Yonner card: a YonnerRound bullet-modifier card that also keeps a Yonner stacking effect on the
 * player while the card is held. Its stat costs are set in two places: movement speed goes through
 * the stats parameter of SetupGun, and block cooldown is set in an overriding SetupCard after the
 * base setup has run.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

public class YonnerCard : BulletModCard<YonnerRound>
{
    protected override void SetupGun(Gun gun, CharacterStatModifiers stats)
    {
        // SetupGun also receives the CharacterStatModifiers, so the move speed cost (0.85, shown
        // as -15%) can sit here beside the gun setup.
        stats.movementSpeed = 0.85f; // 15% slower
    }


    public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        // Calling base first keeps whatever BulletModCard.SetupCard does. Leaving the call out
        // would skip that setup entirely.
        base.SetupCard(cardInfo, gun, cardStats, statModifiers, block);
        block.cdMultiplier = 1.25f; // 25% longer block cooldown
    }

    /// <summary>
    /// Add and Remove name the same Yonner type, so pickups and removals stay paired.
    /// </summary>
    public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        => StackingEffect.Add<Yonner>(player, characterStats);

    public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        => StackingEffect.Remove<Yonner>(player, characterStats);

    protected override string GetTitle() => "Yonner";
    protected override string GetDescription() => "<color=#7CFC00>Star Shrek?</color> <color=#BF7AFF>Artist Bullets?</color> What does this mean...";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;
    protected override CardInfoStat[] GetStats() => [
        Stat(true, "Bullets", "Artist"),
        Stat(false , "Block cooldown" , "+25%" ),
        Stat(false , "Move speed" , "-15%" ),
    ];
}
