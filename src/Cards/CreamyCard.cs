/*
 * Creamy card: a CreamRound bullet-modifier card that adds a Creamy stacking effect while the card
 * is held and removes it when the card is removed. The gun setup speeds up firing and slows down
 * reloading. The 'X' activation and the 20s cooldown appear only in the card text.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

public class CreamyCard : BulletModCard<CreamRound>
{
    /// <summary>
    /// attackSpeed scales the time between shots, so 1/1.5 ≈ 0.667 is shown as +50% attack speed. A
    /// reloadTime of 1.25 matches the -25% reload speed line.
    /// </summary>
    protected override void SetupGun(Gun gun, CharacterStatModifiers stats) {
        // Shoot 50% faster
        gun.attackSpeed = 1f / 1.5f;

        // A little bit slower reload time, because sad
        gun.reloadTime = 1.25f;
    }

    /// <summary>
    /// Add and Remove use the same Creamy type, so the two calls stay paired as copies of the card
    /// come and go.
    /// </summary>
    public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        => StackingEffect.Add<Creamy>(player, characterStats);

    public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        => StackingEffect.Remove<Creamy>(player, characterStats);

    protected override string GetTitle() => "Creamy";
    protected override string GetDescription() => "Become the <color=#FFF885>Cuck</color>. Activate with 'X'.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
    protected override CardInfoStat[] GetStats() =>
    [
        Stat( true, "Bullet slow" , "50%" ),
        Stat( true , "Attack speed" , "+50%" ),
        Stat( false , "Reload speed" , "-25%" ),
        Stat( false , "Cooldown" , "20s" )
    ];
}
