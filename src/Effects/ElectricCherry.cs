/*
 * Turns the start of each reload into a chain-lightning zap. Update runs on the owning client and
 * compares the reload flag with last frame's value, kept in wasReloading. When reloading turns on,
 * it sends the owner's ID and the IDs of enemies within Radius to RPCA_Zap. RPCA_Zap looks those
 * IDs up on each client, plays the burst at the owner, then stuns each victim that is still active
 * and draws a bolt to it.
 */
using System.Linq;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;
using UnityEngine;

// "Electric Cherry": reloading crackles and stuns nearby enemies.
//
// Reload detection (gun.isReloading) runs on the owner's client; the stun and
// the crackle to each victim then play on every client.
namespace EvtaLix.Effects
{
    public class ElectricCherry : StackingEffect
    {
        public const float Radius = 4.5f;
        public const float Stun = 1f; // seconds

        internal static readonly Color Zap = new Color(0.45f, 0.75f, 1f);

        private Player player;
        private bool wasReloading;

        private void Start() => player = GetComponentInParent<Player>();

        private void Update()
        {
            if (player == null || !ZenUtil.IsMine(player)) return;
            Gun gun = player.data.weaponHandler.gun;
            // An inactive player counts as not reloading, so if they become active partway through
            // a reload, the zap can still fire then.
            bool reloading = gun != null && gun.isReloading && ZenUtil.IsActive(player);

            // Only the frame where reloading turns true fires, so one reload zaps once rather than
            // every frame.
            if (reloading && !wasReloading)
            {
                var victims = ZenUtil.Enemies(player, player.transform.position, Radius, false)
                    .Select(v => v.playerID).ToArray();
                NetworkingManager.RPC(typeof(ElectricCherry), nameof(RPCA_Zap), player.playerID, victims);
            }
            wasReloading = reloading;
        }

        [UnboundRPC]
        private static void RPCA_Zap(int id, int[] victims)
        {
            Player p = ZenUtil.GetPlayer(id);
            if (p == null) return;
            ZenFx.Burst(p.transform.position, new Color(Zap.r, Zap.g, Zap.b, 0.55f),
                0.5f, 9f, 0.3f);
            ZenFx.Puff(p.transform.position, Zap, 10, 8f, 0.08f, 0.3f);
            ZenAudio.Play("Sfx_Zap.wav", 0.16f, Random.Range(0.95f, 1.10f));

            if (victims == null) return;
            foreach (int vid in victims)
            {
                Player v = ZenUtil.GetPlayer(vid);
                // A victim that can't be found or isn't active on this client is skipped, and the
                // rest are still handled.
                if (v == null || !ZenUtil.IsActive(v)) continue;
                // Every client computes the same stun, so it lands for everyone.
                if (v.data.stunHandler != null) v.data.stunHandler.AddStun(Stun);

                // Jagged crackle between the two.
                LineRenderer line = EffectKit.Line(ZenSprites.Root, "Zen_CherryBolt", 0.07f,
                    new Color(0.75f, 0.9f, 1f, 0.95f), 15, 1);
                const int Segments = 8;
                line.positionCount = Segments;
                Vector2 a = p.transform.position, b = v.transform.position;
                Vector2 perp = Vector2.Perpendicular(b - a).normalized;
                for (int i = 0; i < Segments; i++)
                {
                    // t runs from 0 to 1 inclusive; with 8 points, i = 3 gives t = 3/7, about
                    // 0.43.
                    float t = i / (float)(Segments - 1);
                    Vector2 point = Vector2.Lerp(a, b, t)
                        + perp * ((i == 0 || i == Segments - 1) ? 0f : Random.Range(-0.35f, 0.35f));
                    line.SetPosition(i, point);
                }
                line.gameObject.AddComponent<FadeLine>().Init(line, 0.3f);
                ZenFx.Puff(b, Zap, 6, 5f, 0.08f, 0.3f);
            }
        }
    }
}
