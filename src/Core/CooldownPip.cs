/*
 * Draws a small coloured dot above a player while one of their ZenAbility components is ready,
 * shown only when that player is local and active. Create places the dot under the shared sprite
 * root and records the ability's position among the player's abilities. From then on, LateUpdate
 * hides it, moves it or destroys it every frame.
 */
using UnityEngine;

namespace EvtaLix.Core
{
    public class CooldownPip : MonoBehaviour
    {
        ZenAbility ability;
        Player player;
        SpriteRenderer sr;
        Color color;
        int slot;

        public static CooldownPip Create(ZenAbility ability, Player player, Color color)
        {
            var go = new GameObject("Zen_CooldownPip");
            go.transform.SetParent(ZenSprites.Root, false);
            var pip = go.AddComponent<CooldownPip>();
            pip.ability = ability;
            pip.player = player;
            pip.color = color;
            pip.sr = go.AddComponent<SpriteRenderer>();
            pip.sr.sprite = ZenSprites.Circle;
            pip.sr.sortingLayerName = "MostFront";
            pip.sr.sortingOrder = 20;
            go.transform.localScale = Vector3.one * 0.22f;
            // The slot is -1 when the ability is not among the player's components, and placement
            // clamps it to 0.
            pip.slot = System.Array.IndexOf(player.GetComponentsInChildren<ZenAbility>(), ability);
            return pip;
        }

        void LateUpdate()
        {
            if (ability == null || player == null) { Destroy(gameObject); return; }
            bool show = ZenUtil.IsMine(player) && ZenUtil.IsActive(player) && ability.Ready;
            sr.enabled = show;
            if (!show) return;
            float scale = Mathf.Max(0.7f, player.transform.localScale.x);
            // Each slot shifts 0.3 to the right starting at -0.6, so slot 2 sits at x = 0. The
            // height follows the player's scale with a floor of 0.7, so a scale of 0.5 still
            // places it at 1.19.
            transform.position = player.transform.position + new Vector3(-0.6f + Mathf.Max(0, slot) * 0.3f, 1.7f * scale, 0f);
            sr.color = color;
        }
    }
}
