using System;
using HarmonyLib;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Blocking fills the magazine again, with a green flash around the player.
    /// currentAmmo is a private field, and the magazine display only redraws through
    /// the gun's own methods, so both are reached by reflection.
    /// </summary>
    public class MaxAmmo : BlockAbility
    {
        private Block blk;

        /// <summary>
        /// No cooldown, so every block refills.
        /// </summary>
        protected override float BaseCooldown => 0f;
        protected override bool ShowPip => false;

        protected override void Start()
        {
            base.Start();
            if (player == null) return;
            blk = player.data.block;
            // The handler is added here and taken off in OnDestroy, so a destroyed card leaves no
            // handler on the block.
            blk.BlockAction += Flash;
        }

        protected override void OnDestroy()
        {
            if (blk != null) blk.BlockAction -= Flash;
            base.OnDestroy();
        }

        private void Flash(BlockTrigger.BlockTriggerType t)
        {
            // The flash shows only for an active player.
            if (player == null || !ZenUtil.IsActive(player)) return;
            Vector2 pos = player.transform.position;
            ZenFx.Burst(pos, new Color(Glow.r, Glow.g, Glow.b, 0.45f), 0.4f, 3f, 0.3f);
            ZenFx.Puff(pos, Glow, 8, 3.5f, 0.1f, 0.5f);
        }

        internal static readonly Color Glow = new Color(0.35f, 1f, 0.45f, 1f);

        protected override bool OnBlockOwner()
        {
            try
            {
                GunAmmo ga = player.data.weaponHandler.gun.GetComponentInChildren<GunAmmo>();
                if (ga == null) return false;
                // Order matters. Reload first, then force currentAmmo to maxAmmo, then redraw so
                // the display shows the full magazine.
                Traverse.Create(ga).Method("ReloadAmmo", new object[] { false }).GetValue();
                Traverse.Create(ga).Field("currentAmmo").SetValue(ga.maxAmmo);
                Traverse.Create(ga).Method("ReDrawTotalBullets").GetValue();
                ZenAudio.Play("Sfx_Clank.wav", 0.06f, 1.2f); // the magazine clicking back in
            }
            catch (Exception e)
            {
                // A failed refill is only logged. The block itself still goes ahead.
                Debug.LogWarning("[EvtaLix] Max Ammo refill failed: " + e.Message);
            }
            return false;
        }
    }
}
