/*
 * The look of the add-on's windows: a skin copied once from the default one, a bold header, a
 * grey label and a checkbox whose text lines up with labels indented by six spaces.
 */
using UnityEngine;

namespace Common
{
    internal static class GameSkin
    {
        private static GUISkin skin;
        private static GUIStyle header, dimLabel;

        public static GUISkin Skin => skin ??= new GUISkin
        {
            label = new GUIStyle(GUI.skin.label), verticalScrollbar = new GUIStyle(GUI.skin.verticalScrollbar)
        };

        public static GUIStyle Header => header ??= new GUIStyle(Skin.label) { fontStyle = FontStyle.Bold };

        public static GUIStyle DimLabel
        {
            get
            {
                if (dimLabel == null)
                {
                    dimLabel = new GUIStyle(Skin.label);
                    dimLabel.normal.textColor = new Color(0.7f, 0.7f, 0.7f);
                }
                return dimLabel;
            }
        }

        // The checkbox is four characters wide; two more spaces put the text under a six-space indent.
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
            => GUILayout.Toggle(value, "  " + text, options);
    }
}
