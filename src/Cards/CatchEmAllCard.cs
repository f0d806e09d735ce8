/*
 * Catch 'em all card: a CatchRound bullet-modifier card that adds a CatchEmAll stacking effect to
 * the player on pickup and removes it again on removal. The gun setup pays for this with one less
 * round, slower attacks and longer reloads, which the stat lines repeat.
 */
using ModdingUtils.Extensions;
using Photon.Pun;
using UnboundLib;
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

public class CatchEmAllCard : BulletModCard<CatchRound>
{
    protected override void SetupGun(Gun gun, CharacterStatModifiers stats) {
        // Ammo is added rather than multiplied, so -1 takes one round out of the magazine.
        // attackSpeed 1.35 and reloadTime 1.15 match the -35% and +15% lines.
        gun.ammo = -1;
        gun.attackSpeed = 1.35f;
        gun.reloadTime = 1.15f;
    }

    /// <summary>
    /// Add and Remove name the same effect type, so each pickup is paired with a removal when the
    /// card leaves.
    /// </summary>
    public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        => StackingEffect.Add<CatchEmAll>(player, characterStats);

    public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        => StackingEffect.Remove<CatchEmAll>(player, characterStats);

    protected override string GetTitle() => "Catch 'em all";
    protected override string GetDescription() => "Shoot an enemy to mark them. Block, and your next shot teleports the marked enemy to wherever that bullet lands.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    protected override CardInfoStat[] GetStats() =>
    [
        Stat(false, "Ammo", "-1"),
        Stat(false, "Attack speed", "-35%"),
        Stat(false, "Reload time", "+15%"),
    ];
}
