/*
 * Hooks the add-on into the game loop. Each frame it first syncs the input blocker with the beacon
 * window's rectangles. Then, only while a game runs unpaused with a player on a planet that has a
 * factory, it ticks the window and reacts to the remove and open shortcuts. Every action goes
 * through Run, which turns an exception into a logged error and a short message; Report then logs
 * that message and may show it as a popup. The skipped-ore set is copied into its config entry as
 * a sorted comma list whenever it changes.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace CalraRix
{
    [BepInPlugin(Guid, Name, Version)]
    [BepInProcess("DSPGAME.exe")]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "torrevo.dsp.calrarix";
        public const string Name = "CalraRix";
        public const string Version = "1.0.1";

        private const string ZhNote = "\n（中文由 AI 语言模型生成，作者不懂中文。）";
        internal const int BeaconItem = 2401; // Holo Beacon (全息信标)
        internal const int SubstationItem = 2212; // Satellite Substation (卫星配电站)
        internal const string Tag = "CalraRix";

        internal static ManualLogSource Log;
        private ConfigEntry<KeyboardShortcut> openKey;
        private ConfigEntry<KeyboardShortcut> removeKey;
        private ConfigEntry<float> uiScale;
        /// <summary>
        /// UiScale holds the config value clamped to 0.5–3, so 5 becomes 3 and 0.2 becomes 0.5.
        /// </summary>
        internal static float UiScale = 1f;
        private void OnUiScaleChanged(object sender, EventArgs args) { UiScale = Mathf.Clamp(uiScale.Value, 0.5f, 3f); }
        private static ConfigEntry<string> skippedOres;
        private static readonly HashSet<int> skipped = new HashSet<int>();
        private Harmony harmony;
        private static bool noteShown;

        private void Awake()
        {
            Log = Logger;
            openKey = Config.Bind("Keys", "Open", new KeyboardShortcut(KeyCode.F8), "Opens and closes the beacon window.");
            removeKey = Config.Bind("Keys", "Remove", new KeyboardShortcut(KeyCode.F8, KeyCode.LeftShift),
                "Removes this mod's beacons and their substations on the local planet.");
            uiScale = Config.Bind("UI", "Scale", 1f, "Size of the beacon window, 0.5 to 3.");
            skippedOres = Config.Bind("Ores", "Skipped", "", "Item ids of the ores that get no beacon, as a comma list.");
            // A piece that is not a number is passed over.
            foreach (string s in skippedOres.Value.Split(',')) if (int.TryParse(s, out int ore)) skipped.Add(ore);
            OnUiScaleChanged(null, null);
            uiScale.SettingChanged += OnUiScaleChanged;
            // PatchAll only picks classes with a class-level [HarmonyPatch]; EscapeClose has method-level ones.
            harmony = new Harmony(Guid);
            harmony.CreateClassProcessor(typeof(EscapeClose)).Patch();
            L.zhNote = ZhNote;
        }

        private void OnDestroy()
        {
            harmony?.UnpatchAll(harmony.Id);
        }

        internal static bool IsSkipped(int ore) { return skipped.Contains(ore); }
        internal static void SetSkipped(int ore, bool skip)
        {
            // Add or Remove returns false when the set already had, or already lacked, the ore;
            // nothing changed then, so the config is not rewritten. Sorting keeps the stored list
            // stable: {7,3} is written as 3,7.
            if (skip ? !skipped.Add(ore) : !skipped.Remove(ore)) return;
            var sorted = new List<int>(skipped); sorted.Sort();
            skippedOres.Value = string.Join(",", sorted.ConvertAll(i => i.ToString()).ToArray());
        }

        private void Update()
        {
            try
            {
                // every frame, so a window can never strand the keyboard open
                InputBlocker.Sync(BeaconWindow.ActiveRects(), UiScale);
                if (!GameMain.isRunning || GameMain.isPaused || GameMain.mainPlayer == null) return;
                BeaconWindow.Tick();
                var factory = GameMain.localPlanet?.factory;
                if (factory == null) return;
                // Remove is checked first, so pressing both shortcuts in one frame only removes.
                // While the window is open the popup is suppressed and the message goes to the
                // window instead.
                if (removeKey.Value.IsDown())
                {
                    var msg = Run(() => Beacons.Remove(factory, GameMain.mainPlayer), !BeaconWindow.Open);
                    if (BeaconWindow.Open) BeaconWindow.SetResult(msg);
                }
                else if (openKey.Value.IsDown())
                {
                    BeaconWindow.Toggle();
                }
            }
            catch (Exception e) { Log.LogError(e); }
        }

        private void OnGUI()
        {
            try { BeaconWindow.Draw(); }
            catch (Exception e) { Log.LogError("CalraRix window failed: " + e); }
        }

        /// <summary>
        /// Callers always get a message: whatever the action returns, or the error text if it
        /// threw, is reported and then returned.
        /// </summary>
        internal static string Run(Func<string> action, bool popup = true)
        {
            string msg;
            try { msg = action(); }
            catch (Exception e) { Log.LogError(e); msg = L.T("CalraRix: error, see the BepInEx log.", "CalraRix：出错，请查看 BepInEx 日志。"); }
            Report(msg, popup);
            return msg;
        }

        // Log.LogInfo always lands in BepInEx/LogOutput.log. The popup, and the
        // language note, are for a reader who has never heard of BepInEx: the
        // note appears on the very first popup of the session, without waiting
        // for finding a deposit, which can take a while.
        private static void Report(string text, bool popup)
        {
            Log.LogInfo(text);
            if (!popup) return;
            if (!noteShown && L.Note.Length > 0) { text = text + "\n" + L.Note; noteShown = true; }
            UIRealtimeTip.Popup(text, false, 0);
        }
    }
}
