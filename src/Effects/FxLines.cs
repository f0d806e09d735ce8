/*
 * Draws a line from a to b whose interior points are pushed sideways at random, then fades it out.
 */
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    internal static class FxLines
    {
        // A jittery straight line that fades out.
        internal static void Bolt(Vector2 a, Vector2 b, Color c, float width, float life, float jitter, int points = 8)
        {
            var lr = EffectKit.Line(ZenSprites.Root, "Zen_Bolt", width, c, 18, 1);
            lr.positionCount = points;
            // The unit perpendicular of b - a. The two end points stay on the line, and each
            // interior point is offset along this axis by up to plus or minus jitter.
            Vector2 axis = new Vector2(-(b - a).y, (b - a).x).normalized;
            for (int i = 0; i < points; i++)
            {
                // t runs from 0 to 1 across the points, which needs points to be at least 2.
                float t = (float)i / (points - 1);
                lr.SetPosition(i, Vector2.Lerp(a, b, t) + axis * (i == 0 || i == points - 1 ? 0 : UnityEngine.Random.Range(-jitter, jitter)));
            }
            lr.gameObject.AddComponent<FadeLine>().Init(lr, life);
        }
    }
}
