using System.Collections.Generic;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Timing tower: a block slides side to side, each hit stacks the part that
    /// overlaps the layer below and trims the rest. Speed ramps up with every layer.
    /// </summary>
    internal class TetrisGame : MiniGame
    {
        public const float Time = 15f;
        public const float FieldW = 10f;
        public const float StartW = 4f;
        public const float StartSpeed = 7f;
        public const float SpeedUp = 1.13f;

        private static readonly Color[] Colors =
        {
            new Color(0.2f, 0.85f, 0.95f), // cyan
            new Color(0.95f, 0.85f, 0.2f), // yellow
            new Color(0.7f, 0.3f, 0.9f),   // purple
            new Color(0.3f, 0.85f, 0.35f), // green
            new Color(0.95f, 0.3f, 0.3f),  // red
            new Color(0.25f, 0.45f, 0.95f),
            new Color(0.98f, 0.6f, 0.2f),
        };

        private float left = TetrisGame.Time;
        /// <summary>
        /// Per layer, x is the left edge and y is the width, both in field units.
        /// </summary>
        private readonly List<Vector2> stack = new List<Vector2>(); // x,w per layer, bottom first
        /// <summary>
        /// z is seconds since the piece was clipped; a piece is removed once z passes 1.
        /// </summary>
        private readonly List<Vector3> falling = new List<Vector3>(); // x,w,t for clipped pieces
        /// <summary>
        /// Field units: the field is FieldW wide.
        /// </summary>
        private float x, w = TetrisGame.StartW, speed = TetrisGame.StartSpeed, dir = 1f;
        private float over; // brief pause after a miss before ending

        public override void Begin()
        {
            stack.Clear();
            // Spans 3..7, centred in the 10-unit field.
            stack.Add(new Vector2(3f, 4f)); // base block
            x = 0f;
            dir = 1f;
        }

        public override void Tick(float dt)
        {
            // clipped pieces keep falling for a beat, even after the game ends
            for (var i = falling.Count - 1; i >= 0; i--)
            {
                var f = falling[i];
                f.z += dt;
                // Vector3 is a struct, so the changed copy must be written back.
                falling[i] = f;
                if (f.z > 1f) falling.RemoveAt(i);
            }
            if (Finished) return;
            // After a miss, play pauses 0.8 s so the tumbling block is seen before the game ends.
            if (over > 0f)
            {
                over -= dt;
                if (over <= 0f) Finished = true;
                return;
            }
            left -= dt;
            if (left <= 0f) { Finished = true; return; }
            x += dir * speed * dt;
            // Bouncing off either wall keeps the block within 0..FieldW.
            if (x + w > TetrisGame.FieldW) { x = TetrisGame.FieldW - w; dir = -1f; }
            if (x < 0f) { x = 0f; dir = 1f; }
            Frac = left / TetrisGame.Time;
            if (!Pressed()) return;
            // how much overlaps the layer below
            var below = stack[stack.Count - 1];
            var left2 = Mathf.Max(x, below.x);
            var right = Mathf.Min(x + w, below.x + below.y);
            // An overlap of 0.05 units or less counts as a miss and ends the game with the current
            // score.
            if (right - left2 <= 0.05f)
            {
                // complete miss: the whole block tumbles off
                falling.Add(new Vector3(x, w, 0f));
                over = 0.8f;
                return;
            }
            // A block within 0.12 units of the layer below snaps to that layer's exact position
            // and width, so it loses no width. Example: below at 3, block at 3.1 lands at 3.
            if (Mathf.Abs(x - below.x) < 0.12f)
            {
                // close enough: snap perfect, no trim
                left2 = below.x; right = below.x + below.y;
            }
            else
            {
                // The trimmed left part runs from x to left2, and the right part from right to x +
                // w.
                if (x < left2) falling.Add(new Vector3(x, left2 - x, 0f));
                if (x + w > right) falling.Add(new Vector3(right, x + w - right, 0f));
            }
            // The width never grows, and the next piece uses this trimmed width.
            w = right - left2;
            stack.Add(new Vector2(left2, w));
            Score++; // lines cleared = the layers the tower gained
            // Speed compounds per layer: after 5 layers it is about 1.84x, so 7 becomes about 12.9
            // units per second.
            speed *= TetrisGame.SpeedUp;
            // drop the next piece at a random edge with a new direction
            if (Random.value < 0.5f) { x = 0f; dir = 1f; } else { x = TetrisGame.FieldW - w; dir = -1f; }
        }

        public override void Draw(Rect a, GUIStyle mid, GUIStyle small)
        {
            GUI.Label(new Rect(a.x, a.y, a.width, 40f), Score + (Score == 1 ? " LINE" : " LINES") +
                "   (" + Rewards.TetrisText(Score) + ")", mid);
            var scale = 30f; // px per field unit
            var fieldW = TetrisGame.FieldW * scale;
            var fieldH = 9f;
            var fx = a.center.x - fieldW / 2f;
            var top = a.y + 46f;
            var field = new Rect(fx, top, fieldW, fieldH * scale);
            EvtaLix.Effects.Draw.Box(field, new Color(1f, 1f, 1f, 0.05f));
            for (var c = 1; c < TetrisGame.FieldW; c++)
                EvtaLix.Effects.Draw.Box(new Rect(field.x + c * scale, field.y, 1f, field.height), new Color(1f, 1f, 1f, 0.04f));
            // At most 8 layers are drawn, leaving the top row for the moving block. Example: 12
            // layers draws layers 4..11.
            var visible = Mathf.Max(0, stack.Count - (int)fieldH + 1);
            for (var i = visible; i < stack.Count; i++)
            {
                var lvl = stack[i];
                var py = field.yMax - (i - visible + 1) * scale;
                // Colors follow the absolute layer index, so each layer keeps its color while the
                // tower scrolls.
                EvtaLix.Effects.Draw.Block(new Rect(field.x + lvl.x * scale, py, lvl.y * scale, scale - 2f), Colors[i % Colors.Length]);
            }
            var cy = field.yMax - (stack.Count - visible + 1) * scale;
            if (!Finished && over <= 0f)
                EvtaLix.Effects.Draw.Block(new Rect(field.x + x * scale, cy, w * scale, scale - 2f), Colors[stack.Count % Colors.Length]);
            // clipped bits falling off the sides of the tower
            foreach (var f in falling)
                EvtaLix.Effects.Draw.Block(new Rect(field.x + f.x * scale, cy + f.z * f.z * 300f, f.y * scale, scale - 2f), new Color(0.6f, 0.6f, 0.65f, 1f - f.z));
            EvtaLix.Effects.Draw.Bar(new Rect(a.x, a.yMax - 24f, a.width, 16f), left / TetrisGame.Time, MiniGames.Accent(2));
            GUI.Label(new Rect(a.x, a.yMax - 54f, a.width, 26f), over > 0f ? "MISSED!" : "CLICK / SPACE TO DROP", small);
        }
    }
}
