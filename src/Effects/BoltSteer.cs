using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Sets a bolt's velocity each frame so it reaches its target point — used
    /// for the seats of a Ferris ring, which follow a moving point.
    /// </summary>
    public class BoltSteer : MonoBehaviour
    {
        internal ZenBolt bolt;
        internal Vector2 target;
        internal bool active = true;

        void Update()
        {
            // Removes only this component once the bolt is gone, leaving its GameObject alone.
            if (bolt == null) { Destroy(this); return; }
            if (!active) return;
            // The 1ms floor keeps the division finite on a zero-length frame.
            float dt = Mathf.Max(Time.deltaTime, 0.001f);
            // Velocity is the whole gap divided by dt, so the bolt lands on the target in one
            // frame; a 2-unit gap at dt 0.02 gives 100 units/s.
            bolt.velocity = (target - (Vector2)bolt.transform.position) / dt;
        }
    }
}
