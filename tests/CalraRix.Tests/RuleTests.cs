/*
 * Calls Beacons.Survey, Place and Remove and Plugin.Run directly, bypassing the window, to pin the
 * distances, counts and messages they rest on. Each test starts on a planet of radius 200, so a
 * vein at 200 lies on the surface and one at 170 lies under it. OurGhost adds a Holo Beacon ghost
 * that counts as the plugin's own only by its content starting "\nCalraRix\n". Beacon reads the
 * position of the first beacon ghost.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace CalraRix.Tests
{
    // The rules that placing, surveying and removing rest on.
    public class RuleTests : HostTest
    {
        private static void OurGhost(float x, float y, float z)
            => F.AddPrebuildDataWithComponents(new PrebuildData { protoId = 2401, pos = new Vector3(x, y, z), itemRequired = 1, content = "\nCalraRix\n" });

        private static Vector3 Beacon => Ghosts.First(g => g.protoId == 2401).pos;

        [Fact]
        public void SurveyJudgesMinedBeforeBuriedBeforeMarkedAndSortsRowsByOre()
        {
            // Vein 1 has one mined node under the ground and one on the surface, and the row
            // counts it as mined; vein 2 is buried, and counts as buried although a ghost sits 2 m
            // off.
            Run("vein Copper 3 0 0 200", "vein Copper 4 0 200 0",
                "vein Iron 1 0 -170 0 1", "vein Iron 1 -200 0 0", // a miner, though a node is buried
                "vein Iron 2 0 0 -170");                           // buried, though our beacon is beside it
            // √(14² + 0.5²) ≈ 14.01 m lies within 15 m, so copper 3 is marked; √(16² + 0.6²) ≈
            // 16.01 m lies outside, so copper 4 is still to mark.
            OurGhost(14, 0, 199.5f);   // 14 m from copper 3: marked
            OurGhost(16, 199.4f, 0);   // 16 m from copper 4: under reach 0 + 15 m it is not
            OurGhost(0, 0, -168);
            var rows = Beacons.Survey(F, out int ours);
            // All three of our ghosts are counted, including the two by patches that are not left
            // to mark.
            Assert.Equal(3, ours);
            // Rows come out in ore order, iron 1001 before copper 1002, although copper was added
            // first.
            Assert.Equal(new[] { 1001, 1002 }, rows.Select(r => r.Ore));
            Assert.Equal((0, 0, 1, 1), (rows[0].ToMark, rows[0].Marked, rows[0].Covered, rows[0].Mined));
            Assert.Equal((1, 1, 0, 0), (rows[1].ToMark, rows[1].Marked, rows[1].Covered, rows[1].Mined));
        }

        [Fact]
        public void PlacePassesOverUnwantedOresAndLetsANeighbourShareAGhost()
        {
            // The iron veins are √(0.3² + 10²) ≈ 10 m apart, so they share one ghost, and copper
            // is filtered out; x > 150 puts that ghost by the iron.
            Run("vein Iron 1 200 0 0", "vein Iron 2 199.7 10 0", "vein Copper 3 0 0 200");
            Assert.StartsWith("CalraRix: 1 unmined patches marked on Aurora", Beacons.Place(F, GameMain.mainPlayer, ore => ore == 1001));
            Assert.Single(Ghosts, g => g.protoId == 2401);
            Assert.True(Beacon.x > 150);
        }

        [Fact]
        public void PlaceKeepsClearOfVeinsBuildingsCollidersAndTheSea()
        {
            Run("vein Iron 1 200 0 0");
            Beacons.Place(F, GameMain.mainPlayer, ore => true);
            // The outward direction runs from the vein to the free beacon spot; each blocker below
            // sits on that line, beyond where the beacon went.
            Vector3 first = Beacon, outward = (first - new Vector3(200, 0, 0)).normalized;
            // a vein 2 m off (3 m kept), a substation 3 m off (4 m kept), a station's collider from 10 m off
            foreach (string blocker in new[] { "vein Copper 2 " + At(first + outward * 2), "building 2212 " + At(first + outward * 3),
                                               "building 2104 " + At(first + outward * 10) })
            {
                // Each blocker gets a fresh planet with only the iron vein, and the beacon must
                // then move more than 1 m from its free spot.
                Run("planet Aurora 200", "vein Iron 1 200 0 0", blocker);
                Beacons.Place(F, GameMain.mainPlayer, ore => ore == 1001);
                Assert.True((Beacon - first).magnitude > 1, blocker);
            }
            Run("planet Sea 200 1000", "vein Iron 1 200 0 0");
            // Once the ground around the vein is lowered, the patch is expected to count as having
            // no free spot.
            F.planet.data.Lower(new Vector3(200, 0, 0), 40, 195);
            Assert.Equal("CalraRix: nothing to mark on Sea (0 patches mined, 0 buried, 1 with no free spot).",
                Beacons.Place(F, GameMain.mainPlayer, ore => true));
        }

        [Fact]
        public void SubstationRingsStayTwoMetresInsideTheCoverRadius()
        {
            PrefabDesc desc = LDB.items.Select(2212).prefabDesc;
            try
            {
                // With a cover radius of 7.9 there is no room for a substation; with 8.1 the
                // substation lands about 8.1 − 2 ≈ 6 m from the beacon.
                desc.powerCoverRadius = 7.9f;
                Run("vein Iron 1 200 0 0");
                Assert.EndsWith("; 1 beacons had no room for a substation.", Beacons.Place(F, GameMain.mainPlayer, ore => true));
                desc.powerCoverRadius = 8.1f;
                Run("planet Aurora 200", "vein Iron 1 200 0 0");
                Beacons.Place(F, GameMain.mainPlayer, ore => true);
                Assert.InRange((Ghosts.Single(g => g.protoId == 2212).pos - Beacon).magnitude, 5.5f, 6.5f);
            }
            finally { desc.powerCoverRadius = 20f; }
        }

        [Fact]
        public void RemoveRefundsOnlyWhatHoldsItsItemAndLeavesOthersStanding()
        {
            TwoPatches();
            Run("item 2401 1", "item 2212 1");
            Beacons.Place(F, GameMain.mainPlayer, ore => true);
            // the first pair is built, the second beacon holds its item, its substation waits
            Run("drones", "drones", "item 2401 1", "drones");
            // A finished beacon and substation, and a beacon ghost whose content is not the
            // plugin's, must all survive Remove.
            Run("building 2401 0 200 0", "building 2212 -200 0 0");
            F.AddPrebuildDataWithComponents(new PrebuildData { protoId = 2401, pos = new Vector3(0, -200, 0), content = "\nOther\n" });
            Assert.Equal("CalraRix: removed 2 beacons and 2 substations on Aurora.", Beacons.Remove(F, GameMain.mainPlayer));
            // The built pair and the beacon ghost holding its item give back their items, so
            // beacons go from 0 to 2 and substations from 0 to 1; the substation ghost still
            // waiting gives back nothing.
            Assert.Equal((2, 1), (Count(2401), Count(2212)));
            Assert.Single(Ghosts);
            Assert.Equal(new[] { 2401, 2212 }, Buildings.Select(b => b.protoId));
        }

        [Fact]
        public void RunTurnsAnErrorIntoALoggedMessageAndAPopup()
        {
            // The exception becomes a returned message, an error logged under the plugin's name
            // and a popup.
            Assert.Equal("CalraRix: error, see the BepInEx log.", Plugin.Run(() => throw new InvalidOperationException("boom")));
            Assert.Contains("[Error  :CalraRix] System.InvalidOperationException: boom", Out.ToString());
            Assert.Contains("[Popup] CalraRix: error, see the BepInEx log.", Out.ToString());
        }
    }
}
