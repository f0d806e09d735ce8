/*
 * Base for the timed mini-games: a subclass advances its state in Tick and renders in Draw, and
 * the caller reads Score, Frac and Finished; Create picks the subclass by number.
 */
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    internal abstract class MiniGame
    {
        public int Score;
        /// <summary>0..1 progress, for the HUD's bar.</summary>
        public float Frac;
        public bool Finished;

        public abstract void Tick(float dt);
        public abstract void Draw(Rect area, GUIStyle mid, GUIStyle small);

        public static MiniGame Create(int kind)
        {
            switch (kind)
            {
                case 1: return new BenchGame();
                case 2: return new TetrisGame();
                case 3: return new SlotGame();
                case 4: return new GalleryGame();
                case 5: return new ReloadGame();
                case 6: return new BlackjackGame();
                // Any unlisted kind, including 0 or a negative number, falls back to the bench
                // game.
                default: return new BenchGame();
            }
        }

        public virtual void Begin() { }

        protected static bool Pressed()
        {
            // Both checks are true only in the frame the press starts, so holding the key or
            // button does not repeat.
            return Input.GetKeyDown(KeyCode.Space) || Input.GetMouseButtonDown(0);
        }

        public int A = -1;
        public int B = -1;
        public int C = -1;
    }
}
