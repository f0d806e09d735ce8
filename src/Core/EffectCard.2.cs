/*
 * Lets one card type add a stacking effect: each pick calls StackingEffect.Add<T>, which either
 * creates the T component under the player or raises its stack count, and each removal calls
 * Remove<T> to undo one step. SetupCard allows multiple copies of the card, then passes to
 * SetupStats for per-card stats.
 */
using UnboundLib;
using UnityEngine;

namespace EvtaLix.Core
{
    /// <summary>Base for cards that attach a stacking effect to the player and undo it on removal.</summary>
    public abstract class EffectCard<T> : ZenCard where T : StackingEffect
    {
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data,
            HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            StackingEffect.Add<T>(player, characterStats);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data,
            HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            StackingEffect.Remove<T>(player, characterStats);
        }

        protected virtual void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats,
            CharacterStatModifiers statModifiers, Block block)
        {
        }

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Set before SetupStats, so an override may still change it.
            cardInfo.allowMultiple = true;
            SetupStats(cardInfo, gun, cardStats, statModifiers, block);
        }
    }
}
