// Stand-in for Unity's text generation types used by uGUI Text: TextGenerator (sizes estimated from
// the text: each character half the font size wide, lines 1.2 font sizes high, wrapped at the
// generation width; it makes no glyph vertices), TextGenerationSettings, UIVertex and TextAnchor.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public struct UIVertex
    {
        public Vector3 position;
    }

    public struct TextGenerationSettings
    {
        public Font font;
        public int fontSize;
        public float scaleFactor;
        public bool resizeTextForBestFit;
        public int resizeTextMinSize, resizeTextMaxSize;
        public Vector2 generationExtents;
    }

    public class TextGenerator
    {
        readonly List<UIVertex> m_Verts = new List<UIVertex>();
        public IList<UIVertex> verts => m_Verts;

        static float Scale(TextGenerationSettings s) => s.scaleFactor > 0 ? s.scaleFactor : 1f;
        static float CharWidth(TextGenerationSettings s) => s.fontSize * 0.5f * Scale(s);

        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            int longest = 0;
            foreach (var line in (str ?? "").Split('\n')) longest = Math.Max(longest, line.Length);
            return longest * CharWidth(settings);
        }

        public float GetPreferredHeight(string str, TextGenerationSettings settings)
        {
            float cw = CharWidth(settings), width = settings.generationExtents.x * Scale(settings);
            int lines = 0;
            foreach (var line in (str ?? "").Split('\n'))
                lines += width > 0 && cw > 0 ? Math.Max(1, (int)Math.Ceiling(line.Length * cw / width)) : 1;
            return lines * settings.fontSize * 1.2f * Scale(settings);
        }

        public bool PopulateWithErrors(string str, TextGenerationSettings settings, GameObject context)
        {
            m_Verts.Clear();
            return true;
        }
    }
}
