/*
 * Picks the push direction for a Thruster on the same object by mode: straight down, toward the
 * shooter, or switching between them every second. Before each Thruster physics step, the Harmony
 * prefix reads Dir, turns the object to face it, and writes it into the thruster's private
 * startForward; LateUpdate also aims it every frame.
 */
using HarmonyLib;
using UnityEngine;

namespace EvtaLix.Effects
{
    // Directional controls for vanilla Thruster. This component only decides the direction.
    public class ThrustDirection : MonoBehaviour
    {
        public const float FlipEvery = 1f;

        public ThrustMode mode;

        private Player shooter;
        private bool looked;
        private bool init;
        private Vector2 spawnForward;
        private float born;

        private void Init()
        {
            // Lazy setup captures the birth time and spawn facing on first use, falling back to
            // right if the facing has no XY part.
            if (init) return;
            init = true;
            born = Time.time;
            spawnForward = (Vector2)transform.forward;
            if (spawnForward.sqrMagnitude < 0.0001f) spawnForward = Vector2.right;
            spawnForward.Normalize();
        }

        private Vector2 TowardShooter()
        {
            // The shooter is looked up once, first in parents and then anywhere under the root,
            // and the result is kept even if none is found.
            if (!looked)
            {
                looked = true;
                SpawnedAttack sa = GetComponentInParent<SpawnedAttack>();
                if (sa == null) sa = transform.root.GetComponentInChildren<SpawnedAttack>();
                if (sa != null) shooter = sa.spawner;
            }
            if (shooter == null) return -spawnForward;
            Vector2 d = (Vector2)shooter.transform.position - (Vector2)transform.position;
            // Within 0.1 units of the shooter this returns zero, which Aim ignores.
            if (d.sqrMagnitude <= 0.01f) return Vector2.zero;
            return d.normalized;
        }

        public Vector2 Dir()
        {
            Init();
            switch (mode)
            {
                case ThrustMode.Down:
                    return Vector2.down;
                case ThrustMode.PushPull:
                    // Odd whole seconds since birth pull toward the shooter and even ones push
                    // along the spawn facing; at 1.5 s, floor gives 1, so it pulls.
                    return Mathf.FloorToInt((Time.time - born) / FlipEvery) % 2 != 0 ? TowardShooter() : spawnForward;
                default:
                    return TowardShooter();
            }
        }

        // Rotates this object to face the current thrust direction.
        internal void Aim()
        {
            Vector2 d = Dir();
            if (d.sqrMagnitude < 0.0001f) return;
            // Using −Z as up makes the object's forward axis point along d within the XY plane.
            transform.rotation = Quaternion.LookRotation(new Vector3(d.x, d.y, 0f), new Vector3(0f, 0f, -1f));
        }

        private void LateUpdate()
        {
            Aim();
        }
    }

    // Aims the thruster and overrides its start direction before each physics step.
    [HarmonyPatch(typeof(Thruster), "FixedUpdate")]
    internal static class ThrusterDirectionPatch
    {
        private static void Prefix(Thruster __instance)
        {
            ThrustDirection td = __instance.GetComponent<ThrustDirection>();
            if (td == null) return;
            Vector2 d = td.Dir();
            td.Aim();
            // The private field is set by name through reflection.
            Traverse.Create(__instance).Field("startForward").SetValue(d);
        }
    }
}
