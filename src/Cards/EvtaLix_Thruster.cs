/*
 * Abstract card base shared by three thruster cards, each supplying only a ThrustMode plus its
 * title and description. Picking any of them adds 0.25s to reload and registers the gun with
 * ThrusterVariants under that mode; removing the card unregisters the same gun-mode pair. Since
 * copies may stack, one gun can be registered several times with one mode or once each with
 * different modes.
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
    public abstract class ThrusterVariantCard : ZenCard
    {
        /// <summary>
        /// Each subclass fixes this value; it is the key passed to ThrusterVariants on both add and
        /// remove, so it has to be the same in both calls.
        /// </summary>
        protected abstract ThrustMode Mode { get; }

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            // reloadTimeAdd is a flat increase in seconds, so two copies give +0.5s.
            gun.reloadTimeAdd = 0.25f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Runs once for each copy picked, so the registry sees one Add per copy.
            ThrusterVariants.Add(gun, Mode);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Uses the same gun and Mode as OnAddCard so the matching registration is the one
            // removed.
            ThrusterVariants.Remove(gun, Mode);
        }

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            ZenCard.Stat(false, "Reload time", "+0.25s"),
        };
    }

    public class ReverseThrusterCard : ThrusterVariantCard
    {
        protected override ThrustMode Mode => ThrustMode.TowardShooter;
        protected override string GetTitle() => "Reverse Thruster";
        protected override string GetDescription() => "Bullets have thrusters that pull targets towards you";
    }

    public class DownThrusterCard : ThrusterVariantCard
    {
        protected override ThrustMode Mode => ThrustMode.Down;
        protected override string GetTitle() => "Down Thruster";
        protected override string GetDescription() => "Bullets have thrusters that push targets down";
    }

    public class PushPullThrusterCard : ThrusterVariantCard
    {
        protected override ThrustMode Mode => ThrustMode.PushPull;
        protected override string GetTitle() => "Push-Pull Thruster";
        protected override string GetDescription() => "Bullets have thrusters that push and pull targets";
    }
}
