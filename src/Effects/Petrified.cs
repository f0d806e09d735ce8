using HarmonyLib;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Petrified: pinned to where you stood when hit for its duration, with a stone husk over the sprite.
    public class Petrified : Curse
    {
        private SpriteRenderer stone;
        private Vector2 pin;

        private static int count;
        internal static bool AnyLive => count > 0;

        protected override void Begin()
        {
            count++;   // counted even on remote copies so the count stays symmetric on every client

            // Captured once; FixedTick keeps forcing the player back to this point.
            pin = p.transform.position;

            // husk drawn over the player's own sprite; local state, the pin is synced through position
            float scale = Mathf.Max(0.7f, p.transform.localScale.x);
            stone = ZenSprites.MakeSprite("Zen_Stone", ZenSprites.Load("Spr_Stone.png", 2.6f),
                pin, new Color(1f, 1f, 1f, 0.92f), 19);
            // Parented to the curse object so the husk is destroyed along with it;
            // worldPositionStays keeps it where it was placed.
            stone.transform.SetParent(this.transform, true);
            stone.transform.localScale = Vector3.one * scale;

            ZenFx.Puff(pin, new Color(0.7f, 0.7f, 0.72f, 0.9f), 10, 4f, 0.14f, 0.4f);
        }

        protected override void Finish()
        {
            // The floor at 0 stops the count going negative if Finish runs more often than Begin.
            count = Mathf.Max(0, count - 1);
            if (p == null) return;   // player already gone
            ZenFx.Puff(p.transform.position, new Color(0.65f, 0.65f, 0.68f, 0.9f), 14, 5f, 0.12f, 0.45f);
            ZenAudio.Play("Sfx_Clank.wav", 0.06f, 1.3f);
        }

        protected override void Tick()
        {
            // The husk follows the player every frame, including on remote copies that move
            // through sync.
            if (stone != null) stone.transform.position = p.transform.position;
        }

        protected override void FixedTick()
        {
            // Only the owning client writes position and velocity; z is kept as it was.
            if (!Mine) return;
            p.transform.position = new Vector3(pin.x, pin.y, p.transform.position.z);
            ZenUtil.SetVelocity(p, Vector2.zero);
        }

        internal static bool Is(Player p) => Curse.Has<Petrified>(p);
    }
}
