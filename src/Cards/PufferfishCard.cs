/*
 * Single-copy card granting the Pufferfish ability, with more health, less ammo, a longer reload
 * and poisoned bullets. The effect component comes through the EffectCard base calls, while the
 * poison is registered per gun with VanillaPoison on add and unregistered on removal.
 */
using UnityEngine;
using System.Collections.Generic;
using Photon.Pun;
using Sonigon;
using Sonigon.Internal;
using UnboundLib; 
using UnboundLib.Cards;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    public class PufferfishCard : EffectCard<Pufferfish>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
            // Health ×1.25 turns 100 max health into 125; ammo -2 is a flat cut, so a 3-round
            // magazine drops to 1.
            statModifiers.health = 1.25f;
            gun.ammo = -2;
            // reloadTimeAdd is a flat +1.5 seconds, so a 2s reload becomes 3.5s.
            gun.reloadTimeAdd = 1.5f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The base call runs first so the EffectCard handling happens before poison is
            // attached to the gun.
            base.OnAddCard(player, gun, gunAmmo, data, health, gravity, block, characterStats);
            VanillaPoison.Add(gun);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            base.OnRemoveCard(player, gun, gunAmmo, data, health, gravity, block, characterStats);
            // Uses the same gun as OnAddCard so the matching poison entry is removed, after the
            // base cleanup.
            VanillaPoison.Remove(gun);
        }

        protected override string GetTitle() => "Pufferfish";
        protected override string GetDescription() => "Getting shot makes you puff up.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;

        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            ZenCard.Stat(true, "Bullets", "Poison"),
            ZenCard.Stat(true, "Health", "+25%"),
            ZenCard.Stat(false, "Ammo", "-2"),
            ZenCard.Stat(false, "Reload time", "+1.5s"),
        };
    }
}
