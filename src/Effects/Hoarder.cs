using HarmonyLib;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Hoarder gives the gun one more round of maximum ammo per card held. Every frame the card count
    // is compared with what was given last time and the gun is corrected by the difference.
    // ReDrawTotalBullets is private, so it is called through Traverse.
    public class Hoarder : StackingEffect
    {
        private Player player;
        private GunAmmo ammo;
        /// <summary>
        /// Rounds added so far. It starts at 0, so the first frame adds one round for every card
        /// already held.
        /// </summary>
        private int given;

        private void Start()
        {
            player = this.GetComponentInParent<Player>();
            Gun g = player != null && player.data.weaponHandler != null ? player.data.weaponHandler.gun : null;
            ammo = g != null ? g.GetComponentInChildren<GunAmmo>() : null;
        }

        private void Update()
        {
            if (Retired || player == null || ammo == null || player.data.currentCards == null) return;
            int now = player.data.currentCards.Count;
            if (now == given) return;

            // The difference is applied in either direction, and maximum ammo never drops below
            // one round.
            ammo.maxAmmo = Mathf.Max(1, ammo.maxAmmo + (now - given));
            given = now;

            // A failed redraw is ignored; the new maximum is kept either way.
            try { Traverse.Create(ammo).Method("ReDrawTotalBullets").GetValue(); } catch { }
        }
    }
}
