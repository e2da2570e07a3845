/*
 * Picks the English or the Chinese text by the game's language, and holds the language note that
 * Plugin hands over at start: shown only while the game runs in Chinese.
 */
using Common;
using UnityEngine;

namespace CalraRix
{
    internal static class L
    {
        internal static string zhNote = "";

        public static string T(string en, string zh) => Localization.isZHCN ? zh : en;

        public static string Note => Localization.isZHCN ? zhNote : "";

        // The window keeps 24 units of height for this line.
        public static void DrawNote()
        {
            if (Note.Length > 0) GUILayout.Label(Note, GameSkin.DimLabel);
        }
    }
}
