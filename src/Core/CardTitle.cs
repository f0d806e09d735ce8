/*
 * AddTo finds the child named Text_Name and its TMPro component, then caches that component's text
 * and richText properties found by reflection. Every LateUpdate reads the title again. If it still
 * equals the last string painted, nothing changes. If not, the tags are stripped, the plain text
 * is kept, and a coloured version is written back. Because the check is against that exact string,
 * a title changed by other code is noticed and repainted on the next frame.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace EvtaLix.Core
{
    // Paints a card's title as a gradient, one colour per visible character (blue -> violet -> pink),
    // using rich-text colour tags. When visuals are switched off the plain title is put back.
    public class CardTitle : MonoBehaviour
    {
        internal static readonly Color[] Stops =
        {
            new Color32(0x7D, 0xAF, 0xFF, 0xFF), // blue
            new Color32(0xC3, 0x9B, 0xFF, 0xFF), // violet
            new Color32(0xFF, 0xAA, 0xDC, 0xFF), // pink
        };

        private Component text;
        private PropertyInfo textProp, richProp;
        private string plain, applied;

        internal static void AddTo(GameObject card)
        {
            // A card that already has a CardTitle is skipped, so calling AddTo twice adds only
            // one.
            if (card == null || card.GetComponent<CardTitle>() != null) return;
            var nameText = card.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == "Text_Name");
            if (nameText == null) return;
            // TextMeshPro text component, found by reflection.
            var tmp = nameText.GetComponents<Component>().FirstOrDefault(c => c != null
                && c.GetType().GetProperty("text") != null && c.GetType().FullName.StartsWith("TMPro"));
            if (tmp == null) return;
            var comp = card.AddComponent<CardTitle>();
            comp.text = tmp;
            comp.textProp = tmp.GetType().GetProperty("text");
            comp.richProp = tmp.GetType().GetProperty("richText");
            comp.Refresh();
        }

        void LateUpdate() => Refresh();

        void Refresh()
        {
            if (text == null || textProp == null) return;
            string s = textProp.GetValue(text, null) as string;
            if (string.IsNullOrEmpty(s)) return;

            if (!Plugin.VisualsOn)
            {
                // toggled off: put the plain title back, once
                if (applied != null && s == applied) textProp.SetValue(text, plain, null);
                // The plain text is restored only while the title still holds the painted string,
                // so text set by other code is left alone. Clearing applied makes the next frame
                // with visuals on paint from scratch.
                applied = null;
                return;
            }
            if (s == applied) return; // already painted

            plain = StripTags(s);
            // richText may be absent or refuse the value, and its failure is ignored. The tagged
            // text is written either way.
            try { richProp?.SetValue(text, true, null); } catch { }
            applied = Gradient(plain);
            textProp.SetValue(text, applied, null);
        }

        // Colours each non-whitespace character by its position along the gradient.
        static string Gradient(string s)
        {
            int total = s.Count(ch => !char.IsWhiteSpace(ch));
            if (total == 0) return s;
            var sb = new StringBuilder();
            int i = 0;
            foreach (char ch in s)
            {
                if (char.IsWhiteSpace(ch)) { sb.Append(ch); continue; }
                // i counts non-whitespace characters only. For "Ab c" there are three, giving t =
                // 0, 0.5 and 1 for A, b and c. A single character gets t = 0, which avoids
                // dividing by zero.
                Color c = At(total == 1 ? 0f : (float)i / (total - 1));
                sb.Append("<color=#").Append(Hex(c)).Append('>').Append(ch).Append("</color>");
                i++;
            }
            return sb.ToString();
        }

        static Color At(float t)
        {
            int lastStop = Stops.Length - 1;
            // With three stops, t maps onto x in [0, 2]. seg is capped at 1 so that t = 1 gives
            // seg 1 with weight 1, the last stop, instead of indexing past the array. For example,
            // t = 0.75 gives x = 1.5, halfway from violet to pink.
            float x = Mathf.Clamp01(t) * lastStop;
            int seg = Mathf.Min(lastStop - 1, (int)x);
            return Color.Lerp(Stops[seg], Stops[seg + 1], x - seg);
        }

        /// <summary>
        /// Produces RRGGBB with no alpha. Each channel is truncated, not rounded, so 0.999 becomes
        /// FE.
        /// </summary>
        static string Hex(Color c) =>
            ((int)(Mathf.Clamp01(c.r) * 255)).ToString("X2") +
            ((int)(Mathf.Clamp01(c.g) * 255)).ToString("X2") +
            ((int)(Mathf.Clamp01(c.b) * 255)).ToString("X2");

        /// <summary>
        /// Removes every run from '&lt;' through the next '&gt;', which undoes the colour tags
        /// added by Gradient before a repaint.
        /// </summary>
        static string StripTags(string s)
        {
            var sb = new StringBuilder();
            bool inTag = false;
            foreach (char c in s)
            {
                if (c == '<') { inTag = true; continue; }
                if (c == '>' && inTag) { inTag = false; continue; }
                if (!inTag) sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
