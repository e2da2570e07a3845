/*
 * Holds the game's input back while the mouse pointer is over one of the add-on's windows, and
 * lets go as soon as it leaves or no window is shown. The rects are in unscaled GUI units from the
 * top left; the pointer comes in pixels from the bottom left, and one unit is scale pixels.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CalraRix
{
    internal static class InputBlocker
    {
        private static bool blocking;

        public static void Sync(List<Rect> rects, float scale)
        {
            Vector3 m = Input.mousePosition;
            var p = new Vector2(m.x / scale, (Screen.height - m.y) / scale);
            bool over = rects.Exists(r => r.Contains(p));
            // Only a change is handed on, so a hold that the game set itself is left alone.
            if (over == blocking) return;
            blocking = over;
            VFInput.inputBlocked = over;
        }
    }
}
