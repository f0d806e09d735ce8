// Stand-in for UnboundLib's extension methods that the plugin calls.
using System;
using System.Collections;
using System.Collections.Generic;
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

        // Actors still to answer a SyncMethod call, by (object, method).
        private static readonly Dictionary<(MonoBehaviour, string), HashSet<int>> pending = new Dictionary<(MonoBehaviour, string), HashSet<int>>();

        // Runs the [UnboundRPC] method on every client (offline: only here) and waits until the other actors
        // (null: every other client, none offline) have answered through RemovePendingRequest.
        public static IEnumerator SyncMethod(this MonoBehaviour mb, string methodName, int[] actors, params object[] data)
        {
            const BindingFlags any = BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var method = mb.GetType().GetMethods(any).FirstOrDefault(m => m.Name == methodName && m.GetCustomAttribute<UnboundRPC>() != null);
            if (method == null) throw new MissingMethodException(mb.GetType().FullName, methodName);
            var waiting = new HashSet<int>(actors ?? new int[0]);
            waiting.Remove(PhotonNetwork.LocalPlayer.ActorNumber);
            pending[(mb, methodName)] = waiting;
            method.Invoke(method.IsStatic ? null : mb, NetworkingManager.Args(method, data ?? new object[] { null }));
            return WaitForAnswers((mb, methodName));
        }

        private static IEnumerator WaitForAnswers((MonoBehaviour, string) key)
        {
            while (pending.TryGetValue(key, out var set) && set.Count > 0) yield return null;
            pending.Remove(key);
        }

        public static void RemovePendingRequest(this MonoBehaviour mb, int actor, string methodName)
        {
            if (pending.TryGetValue((mb, methodName), out var set)) set.Remove(actor);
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
