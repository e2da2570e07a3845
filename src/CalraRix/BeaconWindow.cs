/*
 * Runs a scalable IMGUI window that surveys the local planet's ore rows and lets the player
 * include or skip ore types and place or remove beacons, plus a Harmony postfix that closes it on
 * Escape. All state lives in static fields shared by Toggle, Tick, Draw and DrawWindow. Toggle
 * opens the window only when a local planet factory exists and takes a fresh survey. Tick closes
 * it when the planet changes and re-surveys every two seconds otherwise. Place and Remove actions
 * run through Plugin.Run and trigger an immediate Refresh so the counts update.
 */
using System.Collections.Generic;
using Common;
using UnityEngine;
using HarmonyLib;

namespace CalraRix;

// Shown only while the game's standard UI (UIGame.active) is up.
internal static class BeaconWindow
{
    /// <summary>
    /// Layout width in unscaled units; the screen size is divided by Scale before it is compared
    /// with this.
    /// </summary>
    private const float Width = 560f;
    private const int   WindowId = 6206380;
    /// <summary>
    /// Floored at 0.5, so a UiScale of 0.2 still draws at half size, and the screen-size divisions
    /// never use a tiny factor.
    /// </summary>
    private static float Scale => Mathf.Max(0.5f, Plugin.UiScale);

    private static bool open;
    private static bool placed;
    /// <summary>
    /// Planet the current survey belongs to; Tick closes the window when the local factory reports
    /// a different one.
    /// </summary>
    private static int  planetId;
    private static int  ourBeacons;
    private static int  beaconsInPack, substationsInPack;
    /// <summary>
    /// Unscaled time of the next automatic survey, so a game time scale does not change the
    /// two-second interval.
    /// </summary>
    private static float nextRefresh;
    private static Vector2 scroll;
    /// <summary>
    /// Kept in unscaled units; Draw recomputes width and height every frame, and only x and y
    /// persist between opens.
    /// </summary>
    private static Rect rect = new(0, 140, Width, 300);
    private static List<Beacons.OreRow> rows = new();
    private static string lastResult = "";
    /// <summary>
    /// Created on the first Draw, because they copy the game skin's label style; until then
    /// ResultHeight returns 0.
    /// </summary>
    private static GUIStyle dim, right, result;

    public static void SetResult(string text) => lastResult = text ?? "";
    private static float ResultHeight()
    {   // estimate how many lines the word-wrapped result takes.
        if (result == null || lastResult.Length == 0) return 0;
        // Subtracts 30 for window padding; spacing is the width of one space in the result style.
        float width = Mathf.Min(Width, rect.width > 0 ? rect.width : Width) - 30, spacing = result.CalcSize(new GUIContent(" ")).x;
        int lines = 1; float used = 0;
        foreach (string word in lastResult.Split(' '))
        {
            float wordWidth = result.CalcSize(new GUIContent(word)).x;
            // Greedy wrap: with width 530, spacing 4 and 500 already used, a 40-wide word needs
            // 544, so it starts a new line with used = 40. The first word on a line is always
            // kept, even if it alone is wider.
            if (used > 0 && used + spacing + wordWidth > width) { lines++; used = wordWidth; }
            else used += (used > 0 ? spacing : 0) + wordWidth;
        }
        // For example, two lines at a lineHeight of 18 give 42.
        return lines * result.lineHeight + 6;
    }

    public static bool Open => open;

    public static void Toggle()
    {
        // Closing leaves the rows and the position as they are; the next open re-surveys anyway.
        if (open) { open = false; return; }
        var factory = GameMain.localPlanet?.factory;
        // With no local planet factory the window stays closed.
        if (factory == null) return;
        open = true; lastResult = "";
        Refresh(factory);
        if (!placed)
        {   // centred horizontally on first open.
            // Screen pixels divided by scale give unscaled units: 1920 / 1.5 = 1280, then (1280 −
            // 560) / 2 = 360, never below 20.
            rect.x = Mathf.Max(20f, (Screen.width / Scale - Width) / 2f);
            placed = true;
        }
    }

    public static void Tick()
    {
        if (!open) return;
        var factory = GameMain.localPlanet?.factory;
        if (factory == null || factory.planetId != planetId) { open = false; return; }
        if (Time.unscaledTime >= nextRefresh) Refresh(factory);
    }

    private static void Refresh(PlanetFactory f)
    {
        planetId = f.planetId;
        rows = Beacons.Survey(f, out ourBeacons);
        beaconsInPack = GameMain.mainPlayer?.package?.GetItemCount(Plugin.BeaconItem) ?? 0;
        substationsInPack = GameMain.mainPlayer?.package?.GetItemCount(Plugin.SubstationItem) ?? 0;
        nextRefresh = Time.unscaledTime + 2f;
    }

    public static List<Rect> ActiveRects()
    {
        var rs = new List<Rect>();
        // Empty while the window is closed or the game UI is hidden.
        if (open && Visible()) rs.Add(rect);
        return rs;
    }

    private static bool Visible() => GameMain.data != null && GameMain.isRunning
        && UIRoot.instance != null && UIRoot.instance.uiGame.active;

    public static void Draw()
    {
        if (!open || !Visible()) return;
        // The skin and matrix are restored in finally, so an exception while drawing does not
        // leave later GUI scaled or reskinned.
        var prev = GUI.skin;
        GUI.skin = GameSkin.Skin;
        var prevTransform = GUI.matrix;
        float scale = Scale;
        GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(scale, scale, 1f));
        try
        {
            if (dim == null)
            {   // styles that depend on the skin's fonts and colours stay cached.
                dim = new GUIStyle(GameSkin.DimLabel) { wordWrap = true };
                right = new GUIStyle(GameSkin.DimLabel) { alignment = TextAnchor.MiddleRight };
                result = new GUIStyle(GameSkin.DimLabel) { wordWrap = true };
                result.normal.textColor = new Color(1f, 0.85f, 0.45f);
            }
            float uiWidth = Screen.width / scale, uiHeight = Screen.height / scale;
            rect.width = Mathf.Min(Width, uiWidth - 20);
            // A base of 205 plus 30 per row, counting at least one row for the empty message, plus
            // the result height and 8, plus 24 for a note, capped to fit the screen. Three rows
            // with no result or note give 295.
            rect.height = Mathf.Min(uiHeight - 40, 205 + Mathf.Max(1, rows.Count) * 30
                + (lastResult.Length > 0 ? ResultHeight() + 8 : 0) + (L.Note.Length > 0 ? 24 : 0));
            // Clamping keeps the window on screen after a resize. Max(0, …) stops the range from
            // inverting when the window is larger than the screen.
            rect.x = Mathf.Clamp(rect.x, 0f, Mathf.Max(0, uiWidth - rect.width));
            rect.y = Mathf.Clamp(rect.y, 0f, Mathf.Max(0, uiHeight - rect.height));
            // GUI.Window returns the dragged rectangle, so it is stored back.
            rect = GUI.Window(WindowId, rect, DrawWindow, L.T("CalraRix", "CalraRix（矿脉信标）"));
        }
        finally { GUI.matrix = prevTransform; GUI.skin = prev; }
    }

    private static void DrawWindow(int id)
    {
        var factory = GameMain.localPlanet?.factory;
        string planetName = factory?.planet?.displayName ?? "";

        GUILayout.Label(L.T($"Unmined ore patches on {planetName} (no miner, not all buried by foundation):",
                            $"{planetName} 上未开采的矿脉（没有采矿机，未全部被地基覆盖）："), GameSkin.Header);

        // Summed from each row's skip state before this frame's clicks, so a toggle shows up in
        // the button count on the next frame.
        int toPlace = 0;
        scroll = GUILayout.BeginScrollView(scroll, false, false, GUIStyle.none, GUI.skin.verticalScrollbar,
                                           GUILayout.ExpandHeight(true));
        if (rows.Count == 0)
            GUILayout.Label(L.T("This planet has no ore veins.", "这个星球没有矿脉。"), dim);
        foreach (var r in rows)
        {
            bool include = !Plugin.IsSkipped(r.Ore);
            if (include) toPlace += r.ToMark;
            GUILayout.BeginHorizontal();
            // Rows with nothing to mark get a plain label instead of a checkbox.
            bool now = r.ToMark > 0 ? GameSkin.Toggle(include, r.Name, GUILayout.Width(220)) : Label(r.Name, 220f);
            if (r.ToMark > 0 && now != include) Plugin.SetSkipped(r.Ore, !now);
            GUILayout.Label(Counts(r), right, GUILayout.ExpandWidth(true));
            GUILayout.EndHorizontal();
        }
        GUILayout.EndScrollView();

        GUILayout.Space(4);
        GUILayout.BeginHorizontal();
        // All and None change the skip setting for every listed ore, including rows with nothing
        // to mark.
        if (GUILayout.Button(L.T("All", "全选"), GUILayout.Width(70)))
            foreach (var r in rows) Plugin.SetSkipped(r.Ore, false);
        if (GUILayout.Button(L.T("None", "全不选"), GUILayout.Width(70)))
            foreach (var r in rows) Plugin.SetSkipped(r.Ore, true);
        GUILayout.FlexibleSpace();
        GUILayout.Label(L.T($"In inventory: {beaconsInPack} Holo Beacons, {substationsInPack} Satellite " +
                            "Substations (one of each per patch)",
                            $"背包中：全息信标 {beaconsInPack} 个，卫星配电站 {substationsInPack} 座（每处矿脉各一个）"), dim);
        GUILayout.EndHorizontal();

        GUILayout.Space(4);
        GUILayout.BeginHorizontal();
        // Place is greyed out when no included row has anything to mark, and Remove when the
        // survey found none of our beacons. Enabled is reset before Close so that button always
        // works.
        GUI.enabled = toPlace > 0;
        if (GUILayout.Button(L.T($"Place beacons ({toPlace})", $"放置信标（{toPlace}）")))
            if (factory != null)
            {
                // The predicate reads the current skip settings at the moment of placement.
                // Refresh runs right away so the rows and counts do not wait for the next
                // two-second survey.
                lastResult = Plugin.Run(() => Beacons.Place(factory, GameMain.mainPlayer, ore => !Plugin.IsSkipped(ore)), false);
                Refresh(factory);
            }
        GUI.enabled = ourBeacons > 0;
        if (GUILayout.Button(L.T($"Remove beacons ({ourBeacons})", $"移除信标（{ourBeacons}）")))
            if (factory != null)
            {
                lastResult = Plugin.Run(() => Beacons.Remove(factory, GameMain.mainPlayer), false);
                Refresh(factory);
            }
        GUI.enabled = true;
        if (GUILayout.Button(L.T("Close", "关闭"), GUILayout.Width(90))) open = false;
        GUILayout.EndHorizontal();
        // The height comes from ResultHeight, so the wrapped text gets room for every estimated
        // line.
        if (lastResult.Length > 0) GUILayout.Label(lastResult, result, GUILayout.Height(ResultHeight()));
        L.DrawNote();

        // Called last so the buttons get their events before the whole window becomes a drag
        // handle.
        GUI.DragWindow();
    }

    // Stands in for the toggle on rows with nothing to mark, indented to line up with the checkbox rows.
    private static bool Label(string text, float width)
    {
        // Six spaces of indent line the name up with the text of the checkbox rows.
        GUILayout.Label("      " + text, dim, GUILayout.Width(width));
        return false;
    }

    /// <summary>
    /// Joins only the non-zero counts, so ToMark 2 and Mined 1 give "2 to mark · 1 mined". A row
    /// with all counts zero gives an empty string.
    /// </summary>
    private static string Counts(Beacons.OreRow r)
    {
        var parts = new List<string>();
        if (r.ToMark > 0) parts.Add(L.T($"{r.ToMark} to mark", $"{r.ToMark} 处待标记"));
        if (r.Marked > 0) parts.Add(L.T($"{r.Marked} marked", $"{r.Marked} 处已标记"));
        if (r.Covered > 0) parts.Add(L.T($"{r.Covered} buried", $"{r.Covered} 处被地基掩埋"));
        if (r.Mined > 0) parts.Add(L.T($"{r.Mined} mined", $"{r.Mined} 处已开采"));
        return string.Join(L.T(" · ", " · "), parts.ToArray());   // U+00B7 middle dot
    }
}

/// <summary>
/// Runs after VFInput.OnUpdate. On an unpaused Escape press it closes an open window and calls
/// VFInput.UseEscape for that press.
/// </summary>
internal static class EscapeClose
{
    [HarmonyPostfix, HarmonyPatch(typeof(VFInput), nameof(VFInput.OnUpdate))]
    public static void Postfix()
    {
        if (!VFInput.escape || GameMain.isPaused) return;
        if (BeaconWindow.Open) { BeaconWindow.Toggle(); VFInput.UseEscape(); }
    }
}
