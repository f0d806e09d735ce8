/*
 * Runs a three-reel slot round in which the reels spin with elapsed time until a press or the
 * auto-stop deadline. At that moment all three results are decided and held in A, B and C. Tick
 * then reveals the second and third reels after fixed gaps and sets Score from Match when the last
 * one lands. DrawReels renders spinning reels from time and stopped ones from their icon index.
 */
using System.Collections.Generic;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Three reels: cherry/lemon/bell/diamond/seven. One press stops the first
    /// reel; the other two stop by themselves shortly after.
    /// </summary>
    internal class SlotGame : MiniGame
    {
        public const int Seven = 4;
        public const float SpinSpeed = 11f;     // icons per second
        public const float AutoStop = 6f;       // reels stop by themselves after this long
        public const float Gap2 = 0.9f;
        public const float Gap3 = 1.8f;
        public const float MatchChance = 0.22f;

        public static readonly string[] Icons =
        {
            "Ui_Slot_Cherry.png", "Ui_Slot_Lemon.png", "Ui_Slot_Bell.png", "Ui_Slot_Diamond.png", "Ui_Slot_Seven.png",
        };
        /// <summary>
        /// Elapsed time keeps growing after the round finishes, since it also drives the spin
        /// animation.
        /// </summary>
        private float t;
        private float stopAt = -1f;
        /// <summary>
        /// Icon index each reel shows, or -1 while that reel is still spinning in DrawReels.
        /// </summary>
        private readonly int[] shown = { -1, -1, -1 };
        private static readonly Dictionary<int, Texture> tex = new Dictionary<int, Texture>();

        public override void Tick(float dt)
        {
            t += dt;
            if (Finished) return;
            if (stopAt < 0f)
            {
                // The bar empties just as the reels stop by themselves.
                Frac = 1f - t / SlotGame.AutoStop;
                if (Pressed() || t >= SlotGame.AutoStop)
                {
                    stopAt = t;
                    // Uses the same formula DrawReels uses for reel 0, so the stop lands on the
                    // icon in the window: t = 2.3 gives floor(25.3) = 25, and 25 % 5 = 0.
                    shown[0] = Mathf.FloorToInt(t * SpinSpeed) % SlotGame.Icons.Length;
                    var icon = shown[0];
                    // the second reel matches the first only by chance
                    B = Random.value < SlotGame.MatchChance ? icon : Other(icon);
                    // the third reel matches the first, copies the second, or lands anywhere
                    C = Random.value < SlotGame.MatchChance ? icon
                      : Random.value < 0.15f ? B
                      : Random.Range(0, SlotGame.Icons.Length);
                    A = icon;
                }
                // Reels two and three are revealed on later ticks, not in this one.
                return;
            }
            if (shown[1] < 0 && t >= stopAt + SlotGame.Gap2) shown[1] = B;
            if (shown[2] < 0 && t >= stopAt + SlotGame.Gap3)
            {
                shown[2] = C;
                Score = Match(A, B, C);
            }
            if (shown[2] >= 0 && t >= stopAt + SlotGame.Gap3 + 0.8f) Finished = true;
        }

        private static int Other(int not)
        {
            // Draws uniformly from the four indices other than not: with not = 2, r = 0 or 1 is
            // kept and r = 2 or 3 becomes 3 or 4.
            var r = Random.Range(0, SlotGame.Icons.Length - 1);
            return r < not ? r : r + 1;
        }

        /// <summary>3 = three sevens, 2 = three of a kind, 1 = two of a kind, 0 = nothing.</summary>
        public static int Match(int a, int b, int c)
        {
            // A reel that has not been decided yet scores nothing.
            if (a < 0 || b < 0 || c < 0) return 0;
            if (a == b && b == c) return a == SlotGame.Seven ? 3 : 2;
            if (a == b || b == c || a == c) return 1;
            return 0;
        }

        public static string Verdict(int a, int b, int c)
        {
            switch (Match(a, b, c))
            {
                case 3: return "JACKPOT! 7 7 7";
                case 2: return "THREE OF A KIND!";
                case 1: return "TWO OF A KIND!";
                default: return "No match";
            }
        }

        public override void Draw(Rect a, GUIStyle mid, GUIStyle small)
        {
            var s = new int[3];
            for (var i = 0; i < 3; i++) s[i] = shown[i];
            SlotGame.DrawReels(new Rect(a.x, a.y + 20f, a.width, 170f), s, t, 1f);
            // Before the stop there is a countdown and a prompt, after the third reel a verdict,
            // and between the two only the reels.
            if (stopAt < 0f)
            {
                EvtaLix.Effects.Draw.Bar(new Rect(a.x, a.yMax - 24f, a.width, 16f), Frac, MiniGames.Accent(3));
                GUI.Label(new Rect(a.x, a.y + 210f, a.width, 40f), "CLICK / SPACE TO STOP!", mid);
            }
            else if (shown[2] >= 0)
            {
                GUI.Label(new Rect(a.x, a.y + 210f, a.width, 44f), Verdict(A, B, C), mid);
            }
        }

        public static string VerdictImg(int a, int b, int c)
        {
            switch (Match(a, b, c))
            {
                case 3: return "Jackpot";
                case 2: return "Three";
                case 1: return "Two";
                default: return "NoMatch";
            }
        }

        /// <summary>
        /// Draws a 3-reel slot window (spinning while time advances): a gold frame
        /// with a soft glow around it.
        /// </summary>
        public static void DrawReels(Rect a, int[] reels, float time, float size = 1f)
        {
            // Sizes are scaled by size / 0.8, so size = 1 gives 150 px cells, 165 px height, 15 px
            // gap and padding, and reels 480 px wide.
            var cell = 120f * size / 0.8f;
            var ch = 132f * size / 0.8f;
            var gap = 12f * size / 0.8f;
            var pad = 12f * size / 0.8f;
            var reelsW = cell * 3f + gap * 2f;
            var x0 = a.center.x - reelsW / 2f;
            var region = new Rect(x0 - pad, a.y, reelsW + pad * 2f, ch + pad * 2f);
            // soft glow behind the gold frame
            Ui.Img(new Rect(region.x - 30f, region.y - 20f, region.width + 60f, region.height + 40f),
                Ui.GlowTex, new Color(1f, 0.79f, 0.3f, 0.25f));
            Ui.Round(region, new Color(0.88f, 0.66f, 0.18f), 22f * size);
            // The frame is three stacked rounded rects: light gold over the top 55%, then darker
            // gold from 30% down, so only the top 30% stays light.
            Ui.Round(new Rect(region.x, region.y, region.width, region.height * 0.55f), new Color(1f, 0.84f, 0.42f), 22f * size);
            Ui.Round(new Rect(region.x, region.y + region.height * 0.3f, region.width, region.height * 0.7f), new Color(0.88f, 0.66f, 0.18f), 22f * size);
            for (var i = 0; i < 3; i++)
            {
                var cell2 = new Rect(x0 + i * (cell + gap), a.y + pad, cell, ch);
                Ui.Round(cell2, new Color(0.97f, 0.957f, 0.925f), 16f * size);
                Ui.Round(new Rect(cell2.x, cell2.yMax - 8f * size, cell, 8f * size), new Color(0f, 0f, 0f, 0.07f), 4f);
                var m = cell * 0.14f;
                if (reels[i] >= 0)
                    EvtaLix.Effects.Draw.Tex(new Rect(cell2.x + m, cell2.y + (ch - (cell - m * 2f)) / 2f, cell - m * 2f, cell - m * 2f), SlotGame.Icon(reels[i]), UnityEngine.Color.white);
                else
                {
                    // Each reel is offset by 1.7 icons so the three do not spin in step.
                    var speed = time * SpinSpeed + i * 1.7f;
                    var idx = Mathf.FloorToInt(speed) % SlotGame.Icons.Length;
                    // The fractional part scrolls the icons down by up to one cell height while
                    // the next icon slides in from above.
                    var f = speed - Mathf.Floor(speed);
                    var sz = cell - m * 2f;
                    // The group clips drawing to the cell and makes coordinates relative to it, so
                    // icons scrolled past the edge are cut off.
                    UnityEngine.GUI.BeginGroup(cell2);
                    EvtaLix.Effects.Draw.Tex(new Rect(m, -sz + f * ch, sz, sz), SlotGame.Icon((idx + 1) % SlotGame.Icons.Length),
                        new Color(1f, 1f, 1f, 0.7f));
                    EvtaLix.Effects.Draw.Tex(new Rect(m, (ch - sz) / 2f + f * ch, sz, sz), SlotGame.Icon(idx),
                        new Color(1f, 1f, 1f, 0.7f));
                    UnityEngine.GUI.EndGroup();
                }
            }
        }

        private static Texture Icon(int i)
        {
            Texture t;
            // A null texture is cached too but fails this check, so a missing sprite is looked up
            // again on each call.
            if (tex.TryGetValue(i, out t) && t != null) return t;
            var s = ZenSprites.Load(SlotGame.Icons[i], 1f);
            t = s != null ? s.texture : null;
            tex[i] = t;
            return t;
        }
    }
}
