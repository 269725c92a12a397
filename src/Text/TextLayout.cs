using UnityEngine;

namespace ProjectBrainiac.WeekendTextLayout
{
    /// <summary>
    /// The single entry point the UI draws its text through, so every label shares one path.
    /// </summary>
    public static class TextLayout
    {
        /// <summary>Draws the text in the rect with the style; null text draws as empty.</summary>
        public static void Label(Rect rect, string text, GUIStyle style)
        {
            GUI.Label(rect, text ?? "", style);
        }
    }
}
