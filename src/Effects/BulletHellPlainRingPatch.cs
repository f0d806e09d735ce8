/*
 * A Harmony patch around Gun.BulletInit that, for bullets that BulletCopy.Kind reports as 7,
 * empties the gun's spawn list and shoot action during the call and restores them afterward.
 */
using HarmonyLib;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // For the ring bullet, drop the extra spawned objects and the shoot action for this shot
    // so only its base ring remains.
    [HarmonyPatch(typeof(Gun), nameof(Gun.BulletInit))]
    internal static class BulletHellPlainRingPatch
    {
        private static void Prefix(Gun __instance, GameObject bullet, out Saved __state)
        {
            __state = default;
            try
            {
                // Any exception is swallowed and leaves __state unset, so BulletInit runs with the
                // gun unchanged.
                if (__instance == null || bullet == null ||
                    BulletCopy.Kind(bullet) != 7) return;

                __state = new Saved
                {
                    spawn = __instance.objectsToSpawn,
                    onShoot = __instance.ShootPojectileAction,
                    on = true
                };

                __instance.objectsToSpawn = new ObjectsToSpawn[0];
                __instance.ShootPojectileAction = null;
            }
            catch { }
        }

        /// <summary>
        /// Harmony runs finalizers even when BulletInit throws, so the gun's fields are restored
        /// either way; the default state's false flag leaves every other bullet untouched.
        /// </summary>
        private static void Finalizer(Gun __instance, Saved __state)
        {
            if (!__state.on || __instance == null) return;
            __instance.objectsToSpawn = __state.spawn;
            __instance.ShootPojectileAction = __state.onShoot;
        }

        private struct Saved
        {
            public ObjectsToSpawn[] spawn;
            public System.Action<GameObject> onShoot;
            public bool on;
        }
    }
}
