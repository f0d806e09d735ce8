// Stand-in for UnboundLib's extension methods that the plugin calls.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Photon.Pun;
using UnboundLib.Networking;
using UnityEngine;

namespace UnboundLib
{
    public static class ExtensionMethods
    {
        public static void ExecuteAfterSeconds(this MonoBehaviour mb, float delay, Action action)
            => mb.StartCoroutine(AfterSeconds(delay, action));

        public static void ExecuteAfterFrames(this MonoBehaviour mb, int frames, Action action)
            => mb.StartCoroutine(AfterFrames(frames, action));

        private static IEnumerator AfterSeconds(float delay, Action action)
        {
            yield return new WaitForSeconds(delay);
            action();
        }

        private static IEnumerator AfterFrames(int frames, Action action)
        {
            for (int i = 0; i < frames; i++) yield return null;
            action();
        }

        // Runs the [UnboundRPC] method on every client (here: only this one) and waits for their answers (none offline).
        public static IEnumerator SyncMethod(this MonoBehaviour mb, string methodName, int[] actors, params object[] data)
        {
            const BindingFlags any = BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var method = mb.GetType().GetMethods(any).FirstOrDefault(m => m.Name == methodName && m.GetCustomAttribute<UnboundRPC>() != null);
            if (method == null) throw new MissingMethodException(mb.GetType().FullName, methodName);
            method.Invoke(method.IsStatic ? null : mb, NetworkingManager.Args(method, data ?? new object[] { null }));
            return Enumerable.Empty<object>().GetEnumerator();
        }

        // Adds a prefab that PhotonNetwork.Instantiate can make by name.
        public static void RegisterPrefab(this IPunPrefabPool pool, string prefabId, GameObject prefab)
        {
            if (pool is DefaultPool dp) dp.ResourceCache[prefabId] = prefab;
            else throw new InvalidOperationException("prefab pool is not a DefaultPool");
        }
    }
}

// Nothing of this namespace is called; the plugin only imports it.
namespace UnboundLib.Extensions { internal static class Namespace { } }
