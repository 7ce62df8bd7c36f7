// Stand-in for TextMeshPro (Il2CppTMPro): a text keeps what the mod sets, and GetPreferredValues measures
// plainly: a fixed advance per visible character, markup tags skipped, words wrapped at the width given.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Il2CppTMPro
{
    public enum TextAlignmentOptions { TopLeft = 257, Left = 4097, Center = 4098, Right = 4100 }
    public enum TextOverflowModes { Overflow, Ellipsis, Truncate }
    [Flags] public enum FontStyles { Normal = 0, Bold = 1 }

    public class TMP_FontAsset : ScriptableObject { }

    public class TMP_Settings
    {
        public static TMP_FontAsset defaultFontAsset { get; set; }
    }

    public abstract class TMP_Text : UnityEngine.UI.MaskableGraphic
    {
        private static readonly Regex Tags = new("<[^>]*>");

        public string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
        public TMP_FontAsset font { get; set; }
        public float characterSpacing { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        public bool richText { get; set; } = true;
        public TextOverflowModes overflowMode { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool extraPadding { get; set; }
        public float outlineWidth { get; set; }
        public Color32 outlineColor { get; set; }

        /// <summary>A character advances half the font size (plus the spacing); a line is 1.2 font sizes tall.</summary>
        private float Advance => fontSize * (0.5f + characterSpacing / 100f);

        /// <summary>The visible text as the reader sees it, without markup.</summary>
        public string VisibleText => richText ? Tags.Replace(text ?? "", "") : text ?? "";

        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            var visible = richText ? Tags.Replace(text ?? "", "") : text ?? "";
            var lines = new List<int>();
            foreach (var paragraph in visible.Split('\n'))
            {
                var length = 0;
                foreach (var word in paragraph.Split(' '))
                {
                    var wanted = length == 0 ? word.Length : length + 1 + word.Length;
                    if (enableWordWrapping && width > 0 && length > 0 && wanted * Advance > width)
                    {
                        lines.Add(length);
                        length = word.Length;
                    }
                    else length = wanted;
                }
                lines.Add(length);
            }
            var widest = 0;
            foreach (var line in lines) widest = Math.Max(widest, line);
            return new Vector2(widest * Advance, visible.Length == 0 ? 0f : lines.Count * fontSize * 1.2f);
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
