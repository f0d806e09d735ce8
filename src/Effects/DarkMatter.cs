using UnityEngine;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Every fifth shot is replaced by an orb. Each extra stack shortens the
    // wait by one shot, down to every second shot.
    public class DarkMatter : StackingEffect
    {
        public const int Every = 5;

        Player player;
        Gun gun;
        int shots;
        // One count per frame, however often the shot event fires in it.
        int lastFrame = -1;

        void Start()
        {
            player = GetComponentInParent<Player>();
            gun = player != null ? player.data.weaponHandler.gun : null;
            if (gun != null) gun.ShootPojectileAction += OnShot;
            ZenCleanup.OnReset += ResetCount;
        }

        void OnDestroy()
        {
            if (gun != null) gun.ShootPojectileAction -= OnShot;
            ZenCleanup.OnReset -= ResetCount;
        }

        void ResetCount() { shots = 0; }
        void OnShot(GameObject obj)
        {
            // Only the shooter's machine counts. Other clients act only through the RPC.
            if (obj == null || player == null || !ZenUtil.IsMine(player)) return;
            if (lastFrame == Time.frameCount) return;
            lastFrame = Time.frameCount; shots++;
            // More stacks make orbs more often.
            int wait = Mathf.Max(2, Every - (Stacks - 1));
            if (shots < wait) return;
            shots = 0;

            var move = obj.GetComponentInChildren<MoveTransform>();
            // Uses the bullet's own heading, falling back to the aim when it has no mover or
            // barely moves.
            Vector2 dir = move != null && ((Vector2)move.velocity).sqrMagnitude > 0.01f
                ? ((Vector2)move.velocity).normalized : ZenUtil.AimDirection(player);
            Vector2 at = obj.transform.position;
            var pv = obj.GetComponent<PhotonView>();

            // Every client removes the shot and spawns the orb at the sent
            // position and direction.
            NetworkingManager.RPC(typeof(DarkMatter), nameof(RPCA_Fire), player.playerID,
                pv != null ? pv.ViewID : 0, at.x, at.y, dir.x, dir.y);
        }

        [UnboundRPC]
        static void RPCA_Fire(int ownerId, int viewId, float x, float y, float dx, float dy)
        {
            var owner = ZenUtil.GetPlayer(ownerId);
            if (owner == null) return;
            var pv = viewId != 0 ? PhotonNetwork.GetPhotonView(viewId) : null;
            // Each client removes its copy of the networked shot by view id. The orb spawns even
            // if none is found.
            if (pv != null) Object.Destroy(pv.gameObject);
            var go = new GameObject("Zen_DarkMatter");
            go.transform.SetParent(ZenSprites.Root, false);
            go.transform.position = new Vector2(x, y);
            go.AddComponent<DarkOrb>().Init(owner, new Vector2(dx, dy));
            ZenAudio.Play("Sfx_Zap.wav", 0.08f, 0.5f);
        }
    }
}
