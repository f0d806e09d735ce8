/*
 * Base for cards whose effect is a StackingEffect subtype T. Setup lets the card be taken more
 * than once and then hands the stat objects to SetupStats. Gaining the card calls
 * StackingEffect.Add<T> for the player, and losing it calls StackingEffect.Remove<T>.
 */
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Cards;
using ModdingUtils.Extensions;

namespace EvtaLix.Core
{
    public abstract class EffectCard<T> : ZenCard where T : StackingEffect
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Allowing duplicates is what lets a player hold several copies, and so several Add<T>
            // calls, of the same effect.
            cardInfo.allowMultiple = true;
            SetupStats(cardInfo, gun, cardStats, statModifiers, block);
        }

        /// <summary>
        /// Subclasses override this to set their own stats; the default changes nothing.
        /// </summary>
        protected virtual void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block) { }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            StackingEffect.Add<T>(player, characterStats);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            StackingEffect.Remove<T>(player, characterStats);
        }
    }
}
