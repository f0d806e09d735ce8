// Stand-in for Photon PUN 2 in an offline room: PhotonNetwork, PhotonView, the prefab pool and RPCs run locally.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Photon.Realtime
{
    public class Player
    {
        public int ActorNumber;
        public string NickName;
        public bool IsLocal;
        public bool IsMasterClient;
        public Player(int actorNumber, string nickName, bool isLocal)
        { ActorNumber = actorNumber; NickName = nickName; IsLocal = isLocal; IsMasterClient = isLocal; }
        public override string ToString() => "#" + ActorNumber + " '" + NickName + "'";
    }
}

namespace Photon.Pun
{
    public enum RpcTarget { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }
    public enum ViewSynchronization { Off, ReliableDeltaCompressed, Unreliable, UnreliableOnChange }
    public enum OwnershipOption { Fixed, Takeover, Request }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public interface IPunPrefabPool
    {
        GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);
        void Destroy(GameObject gameObject);
    }

    // Prefabs by name from ResourceCache, else Resources.Load.
    public class DefaultPool : IPunPrefabPool
    {
        public readonly Dictionary<string, GameObject> ResourceCache = new Dictionary<string, GameObject>();

        public GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation)
        {
            if (!ResourceCache.TryGetValue(prefabId, out GameObject prefab) || prefab == null)
            {
                prefab = Resources.Load<GameObject>(prefabId);
                if (prefab == null) { Debug.LogError("DefaultPool failed to load \"" + prefabId + "\"."); return null; }
                ResourceCache[prefabId] = prefab;
            }
            // Cloned inactive, as Photon does, so the caller can set data before Awake.
            bool was = prefab.activeSelf;
            if (was) prefab.SetActive(false);
            GameObject go = UnityEngine.Object.Instantiate(prefab, position, rotation);
            if (was) prefab.SetActive(true);
            go.name = prefab.name + "(Clone)";
            return go;
        }

        public void Destroy(GameObject gameObject) => UnityEngine.Object.Destroy(gameObject);
    }

    public static class PhotonNetwork
    {
        public static bool OfflineMode = true;
        public static readonly Photon.Realtime.Player LocalPlayer = new Photon.Realtime.Player(1, "Player 1", true);
        /// <summary>
        /// Always true here, whereas in PUN it is true only on the client that is master of the
        /// room.
        /// </summary>
        public static bool IsMasterClient => true;
        public static bool InRoom => OfflineMode;
        public static IPunPrefabPool PrefabPool = new DefaultPool();

        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            GameObject go = PrefabPool.Instantiate(prefabName, position, rotation);
            if (go == null) return null;
            foreach (var view in go.GetComponentsInChildren<PhotonView>(true))
            {
                view.InstantiationData = data;
                view.AssignNewId();
            }
            go.SetActive(true);
            return go;
        }

        public static void Destroy(GameObject targetGo)
        {
            // Any non-null object goes straight to the pool's Destroy, whereas PUN
            // network-destroys only objects that have a PhotonView and logs an error otherwise.
            if (targetGo != null) PrefabPool.Destroy(targetGo);
        }

        public static void Destroy(PhotonView targetView)
        {
            if (targetView != null) Destroy(targetView.gameObject);
        }

        public static PhotonView GetPhotonView(int viewID) => PhotonView.Find(viewID);
    }

    public class PhotonView : MonoBehaviour
    {
        private static int lastId;
        private static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();

        private int viewId;
        public object[] InstantiationData;
        public ViewSynchronization Synchronization;
        public OwnershipOption OwnershipTransfer;

        // Assigned on first use; a copy made by Instantiate gets its own id.
        public int ViewID
        {
            get
            {
                // PUN's getter only returns the stored id, whereas this one hands out a fresh id
                // when none is set or when the id is registered to another live view.
                if (viewId == 0 || !views.TryGetValue(viewId, out var v) || (v != this && v != null)) AssignNewId();
                return viewId;
            }
            set { viewId = value; views[value] = this; }
        }

        internal void AssignNewId() { ViewID = ++lastId; }

        private void Awake() { _ = ViewID; }
        private void OnDestroy() { if (views.TryGetValue(viewId, out var v) && ReferenceEquals(v, this)) views.Remove(viewId); }

        /// <summary>
        /// Every view reports the local player as its owner and IsMine as true, whereas in PUN both
        /// follow the actor that actually owns the view.
        /// </summary>
        public Photon.Realtime.Player Owner => PhotonNetwork.LocalPlayer;
        public int OwnerActorNr => Owner.ActorNumber;
        public bool IsMine => true;

        internal static PhotonView Find(int viewID)
        {
            if (views.TryGetValue(viewID, out var v) && v != null && v.viewId == viewID) return v;
            return UnityEngine.Object.FindObjectsOfType<PhotonView>().FirstOrDefault(p => p.ViewID == viewID);
        }

        // Runs the named method on this object's components now; targets that exclude this client do nothing.
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            if (target == RpcTarget.Others || target == RpcTarget.OthersBuffered) return;
            parameters ??= new object[] { null };
            const BindingFlags any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            bool found = false;
            foreach (var c in GetComponents<MonoBehaviour>())
            {
                if (c == null) continue;
                var m = c.GetType().GetMethods(any)
                    .Where(x => x.Name == methodName && x.GetParameters().Length >= parameters.Length)
                    .OrderByDescending(x => x.GetParameters().Length == parameters.Length).FirstOrDefault();
                if (m == null) continue;
                found = true;
                m.Invoke(m.IsStatic ? null : c, UnboundLib.Networking.NetworkingManager.Args(m, parameters));
            }
            if (!found) Debug.LogError("PhotonView with ID " + viewId + " has no method \"" + methodName + "\" that takes " + parameters.Length + " argument(s).");
        }
    }
}

// Nothing of this namespace is called; the plugin only imports it.
namespace ExitGames.Client.Photon { internal static class Namespace { } }
