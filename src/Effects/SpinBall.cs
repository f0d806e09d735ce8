using UnityEngine;
using Sonigon;
using ModdingUtils.Utils;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // The blue ball shown while someone's rolling: a spinning sphere over the player with a faint blue trail and a little
    // dust at the feet. Every client creates it through the Sonic RPCs; it exists only while the roll does.
    public class SpinBall : MonoBehaviour
    {
        private Player player;
        private SpriteRenderer ball;
        private TrailRenderer trail;
        private float dustTimer;
        private float dir = 1f;

        public static void Begin(Player p, float dir)
        {
            // A direction change reuses the existing ball, so the rev sound plays only once per
            // roll.
            SpinBall b = p.GetComponentInChildren<SpinBall>();
            if (b == null)
            {
                var go = new GameObject("Zen_SpinBall");
                go.transform.SetParent(p.transform, false);
                b = go.AddComponent<SpinBall>();
                b.player = p;
                ZenAudio.Play("Sfx_SpinRev.wav", 0.3f);
            }
            b.dir = dir;
        }

        public static void End(Player p)
        {
            // A null player is allowed and does nothing.
            SpinBall b = p != null ? p.GetComponentInChildren<SpinBall>() : null;
            if (b == null) { return; }
            ZenFx.Puff(p.transform.position, new Color(0.55f, 0.75f, 1f, 0.8f), 6, 4f, 0.18f, 0.35f);
            Destroy(b.gameObject);
        }

        private void Awake()
        {
            // The scale is set per frame in Update, so the load size only gives the base.
            float unit = 1f;
            ball = ZenSprites.MakeSprite("Zen_SpinBallSprite", ZenSprites.Load("Spr_SpinBall.png", unit), transform.position, Color.white, 25);
            trail = ball.gameObject.AddComponent<TrailRenderer>();
            trail.material = ZenSprites.LineMaterial;
            trail.time = 0.25f;
            trail.startColor = new Color(0.3f, 0.55f, 1f, 0.45f);
            trail.endColor = new Color(0.3f, 0.55f, 1f, 0f);
            trail.sortingLayerName = "MostFront";
            trail.sortingOrder = 24;
        }

        private void OnDestroy()
        {
            // The sprite is made as a separate object, so it must be destroyed along with this
            // component.
            if (ball != null) { Destroy(ball.gameObject); }
        }

        private void Update()
        {
            // Removes a ball left behind if its player or sprite vanished without End being
            // called.
            if (player == null || ball == null) { Destroy(gameObject); return; }        // safety net
            float r = player.HitRadius();
            ball.transform.position = player.transform.position;
            // The ball is 2.6 radii wide, so it covers the player with some margin.
            ball.transform.localScale = Vector3.one * r * 2.6f;
            ball.transform.Rotate(0f, 0f, -dir * 1400f * Time.deltaTime);               // spins in the roll's direction
            trail.startWidth = r * 1.6f;
            trail.endWidth = 0f;

            dustTimer -= Time.deltaTime;
            if (dustTimer > 0f) { return; }
            // Dust spawns about 14 times a second, just under the feet at 1.1 radii down.
            dustTimer = 0.07f;
            ZenFx.Puff((Vector2)player.transform.position + Vector2.down * r * 1.1f, new Color(0.85f, 0.85f, 0.9f, 0.5f), 2, 3f, 0.15f, 0.3f); // a little dust at the feet
        }
    }
}
