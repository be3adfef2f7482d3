// Stand-in for TextMeshPro text (Unity engine), written for the mods in this repo: text settings and a rough text size.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight, MidlineLeft, Midline, MidlineRight }
    public enum TextWrappingModes { NoWrap, Normal, PreserveWhitespace, PreserveWhitespaceNoWrap }
    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page, Linked }

    public class TMP_Text : MaskableGraphic
    {
        public string text = "";
        public float fontSize = 36, fontSizeMin = 18, fontSizeMax = 72;
        public bool enableAutoSizing;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        public TextWrappingModes textWrappingMode = TextWrappingModes.Normal;
        public TextOverflowModes overflowMode;

        /// <summary>
        /// Width is just character count times half fontSize and height is fontSize; TextMeshPro
        /// measures the laid-out glyphs instead.
        /// </summary>
        public Bounds textBounds
        {
            get
            {
                float w = (text ?? "").Length * fontSize * 0.5f, left = rectTransform != null ? rectTransform.rect.xMin : 0;
                return new Bounds(new Vector3(left + w / 2, 0), new Vector3(w, fontSize));
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
