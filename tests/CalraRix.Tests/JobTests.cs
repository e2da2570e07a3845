/*
 * Drives the plugin end to end through script lines given to Host.Do, as a player would. Keys,
 * clicks and pointer positions are set before a frame, and the assertions then read GUI.Lines (the
 * window drawn as text), the ghost and building pools, the player's package, the config file and
 * the captured console. The HostTest constructor gives each test a deleted config, a new empty
 * planet Aurora of radius 200 and a shut window. Time moves only on "wait", so anything the window
 * refreshes on a clock needs one.
 */
using System;
using System.IO;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace CalraRix.Tests
{
    // One test a job, driven through the host example as a player would.
    public class JobTests : HostTest
    {
        [Fact]
        public void LoadWritesTheSettingsAndPatchesEscape()
        {
            // Awake ran in the HostTest constructor after the config was deleted, so these default
            // lines are expected in the file it wrote; the Harmony check expects OnUpdate to be
            // patched under the plugin's Guid.
            string cfg = File.ReadAllText(ConfigPath);
            foreach (string line in new[] { "Open = F8", "Remove = F8 + LeftShift", "Scale = 1", "Skipped = " })
                Assert.Contains(line, cfg);
            Assert.Contains(Plugin.Guid, Harmony.GetPatchInfo(typeof(VFInput).GetMethod(nameof(VFInput.OnUpdate))).Owners);
        }

        [Fact]
        public void ShortcutAndCloseOpenAndShutTheWindow()
        {
            // One F8 opens the window, and a second shuts it, which leaves GUI.Lines empty because
            // Host.Frame clears it at the start of each frame.
            Run("key F8", "frame");
            Assert.StartsWith("== CalraRix ==", Window);
            Run("key F8", "frame");
            Assert.Empty(GUI.Lines);
            // Close is pressed during the second frame; the third frame proves nothing is drawn
            // any more.
            Run("key F8", "frame", "click Close", "frame", "frame");
            Assert.Empty(GUI.Lines);
            // With no local planet, the shortcut must not open the window.
            GameMain.localPlanet = null;
            Run("key F8", "frame");
            Assert.False(BeaconWindow.Open);
        }

        [Fact]
        public void WindowSurveysThePlanetEveryTwoSecondsAndShutsOnAnotherPlanet()
        {
            Run("key F8", "frame");
            Assert.Contains("This planet has no ore veins.", Window);
            // The veins arrive after the window opened, so the text still says there are no veins
            // until "wait 2" lets the survey run again; the trailing 1 makes iron vein 2 the mined
            // patch.
            Run("vein Iron 1 200 0 0", "vein Iron 2 0 0 200 1", "item 2212 3", "frame");
            Assert.Contains("no ore veins", Window);
            Run("wait 2", "frame");
            Assert.Contains("[x]   Iron Ore  1 to mark · 1 mined", Window);
            Assert.Contains("In inventory: 0 Holo Beacons, 3 Satellite Substations", Window);
            // Only a new planet is set here, and the window is expected to shut by itself.
            Run("planet Other 200", "frame");
            Assert.Empty(GUI.Lines);
        }

        [Fact]
        public void RowsAllAndNoneChooseOresAndTheChoiceIsReadBackAtTheNextStart()
        {
            TwoPatches();
            // The click is used in the second frame, and the third draws the copper row unticked.
            Run("key F8", "frame", "click Copper Ore", "frame", "frame");
            Assert.True(Plugin.IsSkipped(1002));
            Assert.Contains("[ ]   Copper Ore", Window);
            Run("click None", "frame");
            string cfg = File.ReadAllText(ConfigPath);
            Assert.Contains("Skipped = 1001,1002", cfg);
            Run("click All", "frame");
            Assert.False(Plugin.IsSkipped(1001) || Plugin.IsSkipped(1002));
            // The file saved while both ores were skipped is written back after All cleared them,
            // and Host.Start (OnDestroy, then a new Awake) must read the skips back in.
            File.WriteAllText(ConfigPath, cfg);
            Host.Start();
            Assert.True(Plugin.IsSkipped(1001) && Plugin.IsSkipped(1002));
        }

        [Fact]
        public void PlacePutsATaggedBeaconWithASubstationBesideEachPatch()
        {
            TwoPatches();
            // There are two patches but only one beacon item, so one beacon ghost waits for its
            // item; the package count staying 1 shows that placing takes nothing from it.
            Run("item 2401 1", "key F8", "frame", "click Place", "frame", "frame");
            Assert.Contains("CalraRix: 2 unmined patches marked on Aurora, each with a Satellite Substation (2); "
                + "1 ghosts wait for Holo Beacons; 2 ghosts wait for Satellite Substations.", Window);
            Assert.Equal(2, Array.FindAll(Ghosts, g => g.protoId == 2401 && g.content.StartsWith("\nCalraRix\nUnmined: ")).Length);
            Assert.Equal(2, Array.FindAll(Ghosts, g => g.protoId == 2212).Length);
            Assert.Equal(1, Count(2401));
            // With both patches now marked, Place counts 0 and is drawn disabled.
            Assert.Contains("[Place beacons (0)] (disabled)  [Remove beacons (2)]", Window);
            Assert.False(Plugin.IsSkipped(1001) || Plugin.IsSkipped(1002)); // rows with nothing to mark keep their choice
        }

        [Fact]
        public void RemoveByButtonAndByShortcutWithAPopupOnlyWhileTheWindowIsShut()
        {
            TwoPatches();
            Run("key F8", "frame", "click Place", "frame", "click Remove", "frame");
            Assert.Empty(Ghosts);
            Assert.Contains("CalraRix: removed 2 beacons and 2 substations on Aurora.", Window);
            // The shortcut removes the beacons while the window is open and shows no popup; the
            // popup comes only after F8 has shut the window.
            Run("click Place", "frame", "key LeftShift F8", "frame", "frame");
            Assert.Empty(Ghosts);
            Assert.DoesNotContain("[Popup]", Out.ToString());
            Run("wait 2", "click Place", "frame", "key F8", "frame", "key LeftShift F8", "frame");
            Assert.Empty(Ghosts);
            Assert.Contains("[Popup] CalraRix: removed 2 beacons and 2 substations on Aurora.", Out.ToString());
        }

        [Fact]
        public void EscapeClosesTheWindowUnlessTheGameIsPaused()
        {
            // While the game is paused, Escape leaves the window open.
            Run("key F8", "frame", "pause on", "key Escape", "frame");
            Assert.True(BeaconWindow.Open);
            Run("pause off", "key Escape", "frame");
            Assert.False(BeaconWindow.Open);
            // The press that shut the window must not also reach the game's own escape flag.
            Assert.False(VFInput.escape);
        }

        [Fact]
        public void UiScaleIsClampedAndScalesTheWindowWhileRunning()
        {
            // A scale of 5 is clamped to 3 and 0.2 to 0.5; a window width of 560 gives 560 × 3 =
            // 1680 and 560 × 0.5 = 280.
            Run("key F8", "config Scale 5", "frame");
            Assert.Equal(3f, Plugin.UiScale);
            Assert.Contains("size 1680x", Window);
            Run("config Scale 0.2", "frame");
            Assert.Equal(0.5f, Plugin.UiScale);
            Assert.Contains("size 280x", Window);
        }

        [Fact]
        public void PointerOverTheWindowHoldsTheGameInputBack()
        {
            Run("key F8", "frame");
            var r = BeaconWindow.ActiveRects()[0];
            // ActiveRects are in GUI coordinates from the top, while the pointer counts from the
            // bottom of the 1080-high screen, so 1080 − r.y − 10 is 10 px inside the top edge and
            // + 10 is 10 px above the window.
            Run($"mouse {r.x + 10} {1080 - r.y - 10}", "frame");
            Assert.True(VFInput.inputBlocked);
            Run($"mouse {r.x + 10} {1080 - r.y + 10}", "frame");
            Assert.False(VFInput.inputBlocked);
            // The pointer stays inside, but once the window is shut the game's input must be let
            // through again.
            Run($"mouse {r.x + 10} {1080 - r.y - 10}", "frame", "key F8", "frame", "frame");
            Assert.False(VFInput.inputBlocked);
        }

        [Fact]
        public void ChineseTextsAndTheNoteOnTheFirstPopupOnly()
        {
            Run("lang zh", "key F8", "frame");
            Assert.StartsWith("== CalraRix（矿脉信标） ==", Window);
            Assert.Contains("这个星球没有矿脉。", Window);
            Assert.Contains("（中文由 AI 语言模型生成，作者不懂中文。）", Window);
            Run("key F8", "frame");
            // Only the output after this point is read, so only the two popups are counted.
            int start = Out.ToString().Length;
            Run("key LeftShift F8", "frame", "key LeftShift F8", "frame");
            string popups = Out.ToString().Substring(start);
            Assert.Contains("[Popup] CalraRix：Aurora 上没有本模组的信标。\n\n（中文由 AI", popups);
            // The AI note appears once, in the first popup only.
            Assert.Equal(popups.IndexOf("（中文由 AI"), popups.LastIndexOf("（中文由 AI"));
        }
    }
}
