using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>5-second bench press: tap into the bar to keep it moving; reps count up.</summary>
    internal class BenchGame : MiniGame
    {
        public const float Time = 5f;
        private float left = BenchGame.Time;
        private float bar = 0f;   // 0..1 rise progress
        private float flash;

        public override void Tick(float dt)
        {
            if (Finished) return;
            left -= dt;
            // Frac drops to 0 when time runs out, so the HUD bar empties.
            if (left <= 0f) { Finished = true; Frac = 0f; return; }
            // gravity pulls the bar down; each tap lifts it, and the bar gets
            // heavier with every rep - steady taps are the whole skill
            var g = 0.9f + 0.07f * Score;
            bar = Mathf.Max(0f, bar - g * dt);
            // At most one tap counts per frame.
            if (Pressed()) bar += 0.2f;
            // Any overshoot past 1 is discarded; each rep restarts the bar from 0.
            if (bar >= 1f)
            {
                Score++;
                bar = 0f;
                // "REP!" shows for 0.35 s after each rep.
                flash = 0.35f;
            }
            flash = Mathf.Max(0f, flash - dt);
            Frac = bar;
        }

        public override void Draw(Rect a, GUIStyle mid, GUIStyle small)
        {
            GUI.Label(new Rect(a.x, a.y, a.width, 40f), Score + (Score == 1 ? " REP" : " REPS") +
                "   (+" + Mathf.RoundToInt(Rewards.BenchPct(Score)) + "% max health)", mid);
            DrawBench(a);
            // left can go slightly negative on the last tick; Bar clamps the fraction.
            EvtaLix.Effects.Draw.Bar(new Rect(a.x, a.yMax - 24f, a.width, 16f), left / BenchGame.Time, MiniGames.Accent(1));
            GUI.Label(new Rect(a.x, a.yMax - 54f, a.width, 26f), flash > 0f ? "REP!" : "MASH SPACE / CLICK!", small);
        }

        private void DrawBench(Rect a)
        {
            // simple bench press: bench with two legs, bar above it
            var cx = a.center.x;
            // All sizes are fixed pixels. Only the horizontal centre follows the area.
            var by = a.y + 250f;
            EvtaLix.Effects.Draw.Box(new Rect(cx - 150f, by, 300f, 18f), new Color(0.35f, 0.25f, 0.2f));
            EvtaLix.Effects.Draw.Box(new Rect(cx - 130f, by + 18f, 12f, 40f), new Color(0.25f, 0.25f, 0.28f));
            EvtaLix.Effects.Draw.Box(new Rect(cx + 118f, by + 18f, 12f, 40f), new Color(0.25f, 0.25f, 0.28f));
            // lifter: head at the end of the bench, body lying on it
            EvtaLix.Effects.Draw.Tex(new Rect(cx - 160f, by - 34f, 52f, 52f), ZenSprites.Circle.texture, new Color(0.95f, 0.75f, 0.5f));
            EvtaLix.Effects.Draw.Box(new Rect(cx - 110f, by - 12f, 220f, 16f), new Color(0.85f, 0.35f, 0.25f));
            // the arms and the bar, resting on the lifter's chest at the bottom
            var t = Mathf.Lerp(by - 30f, by - 170f, bar);
            // The arms run from just under the bar down to the top of the body at by - 12,
            // lengthening as the bar rises.
            EvtaLix.Effects.Draw.Box(new Rect(cx - 40f, t + 6f, 8f, by - 12f - t), new Color(0.95f, 0.75f, 0.5f));
            EvtaLix.Effects.Draw.Box(new Rect(cx + 32f, t + 6f, 8f, by - 12f - t), new Color(0.95f, 0.75f, 0.5f));
            EvtaLix.Effects.Draw.Box(new Rect(cx - 210f, t, 420f, 10f), new Color(0.75f, 0.77f, 0.82f));
            foreach (var s in new[] { -1f, 1f })
            {
                EvtaLix.Effects.Draw.Box(new Rect(cx + s * 175f - 11f, t - 34f, 22f, 78f), new Color(0.15f, 0.15f, 0.18f));
                EvtaLix.Effects.Draw.Box(new Rect(cx + s * 200f - 8f, t - 24f, 16f, 58f), new Color(0.2f, 0.2f, 0.24f));
            }
            // This faint line sits at by - 172, just above the highest bar position at by - 170.
            EvtaLix.Effects.Draw.Box(new Rect(cx - 230f, by - 172f, 460f, 2f), new Color(1f, 1f, 1f, 0.25f));
        }
    }
}
