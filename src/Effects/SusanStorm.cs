using System.Collections.Generic;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Susan Storm: press E to lay a force-field platform under your feet, up to 3 at once.
    public class SusanStorm : KeyAbility
    {
        public const int MaxPlatforms = 3;
        public const float Life = 3f;
        public const float Width = 2.6f;
        public const float Thickness = 0.35f;

        protected override KeyCode Key => Plugin.SusanKey.Value;
        protected override float BaseCooldown => 0.2f;
        protected override bool ShowPip => false;

        // Owner: broadcast the platform spot only. Each client builds its own copy (local visual), but
        // the 3-cap is shared through `placed` so the most recent platform always replaces the oldest.
        protected override bool OnActivateOwner()
        {
            // The drop clears the owner's hit radius plus half the platform thickness, with a 0.05
            // gap so the new collider does not start overlapping the player.
            Vector2 spot = (Vector2)player.transform.position + Vector2.down * (ZenUtil.HitRadius(player) + Thickness * 0.5f + 0.05f);
            NetworkingManager.RPC(typeof(SusanStorm), nameof(RPCA_Place), player.playerID, spot.x, spot.y);
            return true;
        }

        // Every client: prune dead handles, make room (remove oldest), then build this platform.
        [UnboundRPC]
        private static void RPCA_Place(int ownerId, float x, float y)
        {
            // First platform from this owner creates the list, so every client keeps its own
            // per-owner history.
            if (!placed.TryGetValue(ownerId, out List<GameObject> list)) placed[ownerId] = list = new List<GameObject>();
            // Platforms that expired through ForcePlatform are already destroyed and show up as
            // null here, so they must not count toward the cap.
            list.RemoveAll(g => g == null);
            // Loop until there is room for one more: with 3 live platforms, the oldest at index 0
            // is destroyed and this one becomes the third.
            while (list.Count >= MaxPlatforms)
            {
                if (list[0] != null) Object.Destroy(list[0]);
                list.RemoveAt(0);
            }

            GameObject platform = ZenSprites.MakeSprite("Zen_ForceField", ZenSprites.Load("Spr_ForceField.png", Width), new Vector3(x, y, 0f), Field, 11).gameObject;
            platform.layer = 0; // Default layer: solid and collidable with map geometry.
            BoxCollider2D col = platform.AddComponent<BoxCollider2D>();
            // The collider size is in local units, so the world width is divided by the sprite's
            // scale; the 0.001 floor avoids dividing by zero on a zero scale.
            col.size = new Vector2(Width / Mathf.Max(0.001f, platform.transform.lossyScale.x), Thickness);
            platform.AddComponent<ForcePlatform>();
            list.Add(platform);
            ZenFx.Burst(new Vector2(x, y), new Color(Field.r, Field.g, Field.b, 0.6f), 0.3f, 2.5f, 0.2f);
        }

        // On new rounds, drop this player's tracked platforms so the rounds start clean.
        protected override void ResetSpawns()
        {
            if (player != null && placed.TryGetValue(player.playerID, out List<GameObject> list))
            {
                // Entries may already be null after expiring; only live ones are destroyed before
                // the list is emptied.
                foreach (GameObject o in list) if (o != null) Object.Destroy(o);
                list.Clear();
            }
        }

        internal static readonly Color Field = new Color(0.55f, 0.85f, 1f, 1f);
        /// <summary>
        /// Static and keyed by player id, so the cap is shared across all instances of this effect
        /// on a client.
        /// </summary>
        private static readonly Dictionary<int, List<GameObject>> placed = new Dictionary<int, List<GameObject>>();
    }

    // Client-local: flickers once the platform is about to fade, then destroys itself at end of life.
    public class ForcePlatform : MonoBehaviour
    {
        private float age;
        private SpriteRenderer sr;

        private void Start()
        {
            sr = GetComponent<SpriteRenderer>();
        }

        private void Update()
        {
            age += Time.deltaTime;
            float a = 0.75f + Mathf.Sin(age * 10f) * 0.1f;
            // In the last 0.6 s (from 2.4 s of a 3 s life) alpha drops to a quarter for 40% of
            // each 0.1 s cycle, giving the flicker warning.
            if (age > SusanStorm.Life - 0.6f) a *= Mathf.Repeat(age * 10f, 1f) > 0.4f ? 1f : 0.25f;
            if (sr != null) sr.color = new Color(SusanStorm.Field.r, SusanStorm.Field.g, SusanStorm.Field.b, a);
            if (age >= SusanStorm.Life) Destroy(gameObject);
        }
    }
}
