using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

// Limb discovery: a player's limbs are a LegRenderer plus a chain of segment
// transforms.
namespace EvtaLix.Effects
{
    internal static class Limbs
    {
        // Arm LegRenderers are tied to an IKArmMove (via its target or its
        // transform), or carry "arm" in their name.
        internal static bool IsArm(LegRenderer lr, IKArmMove[] arms)
        {
            if (lr == null) return false;
            // arms must be non-null; null entries inside it are skipped.
            foreach (IKArmMove arm in arms)
            {
                if (arm == null) continue;
                // Matches when the renderer's end is the arm's target or transform, or either lies
                // under the other.
                if (arm.target != null
                    && (lr.end == arm.target
                        || lr.end == arm.transform
                        || (lr.end != null && (lr.end.IsChildOf(arm.target) || arm.target.IsChildOf(lr.end)))))
                    return true;
                if (arm.transform.IsChildOf(lr.transform) || lr.transform.IsChildOf(arm.transform))
                    return true;
            }
            // Name match is the last resort and is case-insensitive, so any name containing "arm"
            // counts.
            return lr.gameObject.name.ToLower().Contains("arm");
        }

        // All renderers of the chosen limbs: each limb is a LegRenderer plus a
        // chain of segment transforms.
        internal static List<Renderer> Collect(Player p, bool wantArms)
        {
            var renderers = new List<Renderer>();
            if (p == null) return renderers;
            IKArmMove[] allArms = p.GetComponentsInChildren<IKArmMove>(true);
            foreach (LegRenderer lr in p.GetComponentsInChildren<LegRenderer>(true))
            {
                if (IsArm(lr, allArms) != wantArms) continue;
                // Only legs add the LegRenderer's own child renderers; arms use just their
                // segments.
                if (!wantArms) renderers.AddRange(lr.GetComponentsInChildren<Renderer>(true));
                // segments is read by reflection; if it is absent or null the limb contributes
                // only what was added above.
                List<Transform> segments = Traverse.Create(lr).Field("segments").GetValue<List<Transform>>();
                if (segments == null) continue;
                foreach (Transform segment in segments)
                    if (segment != null) renderers.AddRange(segment.GetComponentsInChildren<Renderer>(true));
            }
            if (wantArms)
            {
                // Held guns and equipment are not part of the arms.
                Gun gun = p.data.weaponHandler != null ? p.data.weaponHandler.gun : null;
                // Runs after collection because segment children can include the held gun or
                // items; null renderers are also dropped.
                renderers.RemoveAll(r => r == null
                    || (gun != null && r.transform.IsChildOf(gun.transform))
                    || r.GetComponentInParent<Gun>() != null
                    || r.GetComponentInParent<Holdable>() != null);
            }
            return renderers;
        }

        internal static Material SpriteMaterial() => Patrick.SpriteMaterial();

        // The player's own skin colour, made opaque; the fallback when the
        // skin colours can't be read.
        internal static Color PlayerColor(Player p, Color fallback)
        {
            // Any failure reading the skin bank, including a bad player ID or null player, yields
            // the fallback.
            try
            {
                var skin = PlayerSkinBank.GetPlayerSkinColors(p.playerID);
                // Alpha is forced to 1 so limbs tinted with this colour are never see-through.
                if (skin != null) { Color c = skin.color; c.a = 1f; return c; }
            }
            catch { }
            return fallback;
        }
    }
}
