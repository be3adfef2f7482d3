/*
 * Turns a transform hierarchy into indented text for the log. Describe starts a recursive Append
 * at depth zero. Append writes one line per node with its name, an inactive marker, RectTransform
 * anchors, position and size, and its component type names, then descends into the children until
 * maxDepth.
 */
using System.Linq;
using System.Text;
using UnityEngine;

namespace FenreNix.KeyBindings
{
    internal static class UiDump
    {
        public static string Describe(Transform root, int maxDepth)
        {
            var sb = new StringBuilder();
            Append(sb, root, 0, maxDepth);
            return sb.ToString();
        }

        private static void Append(StringBuilder sb, Transform t, int depth, int maxDepth)
        {
            // Each level of depth indents by two spaces.
            sb.Append(new string(' ', depth * 2)).Append(t.name);
            // activeSelf reads only the object's own flag, so a child under an inactive parent is
            // not marked.
            if (!t.gameObject.activeSelf) sb.Append(" (inactive)");
            if (t is RectTransform rt)
            {
                sb.Append($"  anchors={rt.anchorMin}-{rt.anchorMax} pos={rt.anchoredPosition} size={rt.rect.size}");
            }
            // Null component entries are skipped before the type names are joined.
            sb.Append("  [")
                .Append(string.Join(",", t.GetComponents<Component>()
                    .Where(c => c != null).Select(c => c.GetType().Name).ToArray()))
                .Append("]\n");
            // Nodes at maxDepth are printed but their children are not; with maxDepth 2 the root,
            // its children and its grandchildren appear.
            if (depth >= maxDepth) return;
            foreach (Transform child in t)
            {
                Append(sb, child, depth + 1, maxDepth);
            }
        }
    }
}
