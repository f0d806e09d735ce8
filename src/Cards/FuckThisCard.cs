/*
 * A stackable card that sets bounces and damage-over-time spread to zero. On a first add it walks
 * every player in PlayerManager and zeroes each gun's reflects and each player's
 * secondsToTakeDamageOver. On a re-add only the holder's own values are zeroed. There is no remove
 * hook, so nothing is restored.
 */
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    public class FuckThisCard : ZenCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // When IsReAdd() is true, the all-player loop is skipped: only this player's gun and
            // stats are reset, and then the method returns.
            if (IsReAdd())
            {
                if (gun != null) gun.reflects = 0;
                characterStats.secondsToTakeDamageOver = 0f;
                return;
            }

            foreach (var p in PlayerManager.instance.players)
            {
                // A missing player or missing data is skipped entirely, and a missing weapon
                // handler, gun or stats only skips that one reset.
                if (p == null || p.data == null) continue;

                if (p.data.weaponHandler != null && p.data.weaponHandler.gun != null)
                    p.data.weaponHandler.gun.reflects = 0;

                if (p.data.stats != null)
                    p.data.stats.secondsToTakeDamageOver = 0f;
            }
        }

        protected override string GetTitle() => "Fuck This";
        protected override string GetDescription() => "Flip the table. EVERYONE's bounces and decay go back to 0. Yours too.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(false, "Everyone's bounces", "Reset"),
                Stat(false, "Everyone's decay", "Reset"),
            };
        }
    }
}
