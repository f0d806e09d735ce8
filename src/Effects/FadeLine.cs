/*
 * Each frame scales the alpha of the color captured in Init linearly toward zero over life
 * seconds. The object is destroyed once the line is gone or age reaches life, so Init must run
 * before Update.
 */
using UnityEngine;

namespace EvtaLix.Effects
{
    // Fades out and removes a LineRenderer over its remaining life.
    public class FadeLine : MonoBehaviour
    {
        private LineRenderer lr;
        private float life;
        private float age;
        private Color c;

        public void Init(LineRenderer l, float t) { lr = l; life = t; c = l.startColor; }

        private void Update()
        {
            age += Time.deltaTime;
            if (lr == null || age >= life) { Destroy(gameObject); return; }
            float a = c.a * (1f - age / life);
            lr.startColor = lr.endColor = new Color(c.r, c.g, c.b, a);
        }
    }
}
