/*
 * Finds unmined ore patches on a planet factory and places tagged beacon ghosts beside them, each
 * optionally paired with an untagged substation ghost. Patches groups the vein pool by group index
 * and classifies each patch. Survey tallies those states per ore for the window. Place walks the
 * patches and searches ring spots with FindSpot and FindSubstationSpot, which share Around,
 * Ground, Clear and Overlaps. Remove undoes this by collecting our beacon positions first, then
 * removing substations on the ring spots around them, then the tagged beacon prebuilds and marker
 * entities, refunding items.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static CalraRix.Plugin;

namespace CalraRix
{
    internal static class Beacons
    {
        // Distances kept from veins (Clearance) and from entities and
        // prebuilds (EntityClearance) when placing a beacon.
        private const float Clearance = 3f;
        private const float EntityClearance = 4f;
        private const float SubVeinClearance = 4.5f;
        private const float SubEntityClearance = 5f;

        // Ring distances around a beacon tried for its substation, nearest first.
        private static readonly float[] SubDistances = new [] { 6f, 9f, 12f };
        private static readonly Collider[] Hits = new Collider[64];

        /// <summary>
        /// Patches are judged in this order: any mined node makes a patch Mined, then having no
        /// open node makes it Covered, and only after that is it tested against claimed beacons for
        /// Marked.
        /// </summary>
        private enum PatchState { ToMark, Marked, Covered, Mined }

        private sealed class Patch
        {
            public int Ore;
            public EVeinType Type;
            public Vector3 Center;      // centroid of the patch's live nodes
            public float Reach;         // farthest node from the centroid
            public List<int> Nodes = new List<int>();   // every node, for regrouping
            public List<int> Open = new List<int>();    // unburied nodes of the deposit
            public PatchState State;
        }

        // Every patch on the planet, by deposit: built from veins, minus the
        // ones already mined or under a foundation, matched against positions
        // already claimed and patches already carrying a beacon.
        private static List<Patch> Patches(PlanetFactory f)
        {
            var groups = new Dictionary<int, Patch>();
            // Slot 0 is never used, and freed slots have an id other than their index, so both are
            // skipped. Nodes that share a group index form one patch. Its ore is the vein type's
            // mining item, or 0 when the vein proto is missing.
            for (int i = 1; i < f.veinCursor; i++)
            {
                ref VeinData v = ref f.veinPool[i];
                if (v.id != i || v.type == EVeinType.None) continue;
                Patch p;
                if (!groups.TryGetValue(v.groupIndex, out p))
                    groups[v.groupIndex] = p = new Patch { Type = v.type, Ore = LDB.veins.Select((int)v.type)?.MiningItem ?? 0 };
                p.Nodes.Add(i);
            }
            var claimed = OurBeaconPositions(f);
            var patches = new List<Patch>(groups.Values);
            foreach (var p in patches)
            {
                bool mined = false;
                foreach (int n in p.Nodes)
                {
                    // A single node with a miner marks the whole patch as mined, but the loop
                    // still sorts every node into Open.
                    if (f.veinPool[n].minerCount > 0) mined = true;
                    if (!Buried(f, f.veinPool[n].pos)) p.Open.Add(n);
                }
                if (mined) { p.State = PatchState.Mined; continue; }
                if (p.Open.Count == 0) { p.State = PatchState.Covered; continue; }
                Vector3 sum = Vector3.zero;
                foreach (int n in p.Open) sum += f.veinPool[n].pos;
                p.Center = sum / p.Open.Count;
                // Reach is measured over every node, not the open ones: a single
                // remaining node would otherwise shrink the centroid's radius to
                // a point and let anything onto the site.
                foreach (int n in p.Nodes) p.Reach = Mathf.Max(p.Reach, (f.veinPool[n].pos - p.Center).magnitude);
                // A patch with one of our beacons within 15 m of its reach is already marked.
                p.State = PatchState.ToMark;
                // Claimed holds beacons from every patch, so a beacon beside a neighbouring patch
                // also counts if it is close enough. Example: with reach 8 m, a beacon 20 m from
                // the centre is under 23 m, so the patch is Marked.
                foreach (Vector3 b in claimed)
                    if ((b - p.Center).magnitude < p.Reach + 15f) { p.State = PatchState.Marked; break; }
            }
            return patches;
        }

        // --- Shared with the beacon window (see BeaconWindow) ------------------

        internal sealed class OreRow
        {
            public int Ore;
            public string Name;
            public int ToMark, Marked, Covered, Mined; // of this planet's patches
        }

        // What the planet holds, per deposit, and how much of it still needs a
        // beacon: the window's asking step.
        public static List<OreRow> Survey(PlanetFactory f, out int ourBeacons)
        {
            // ourBeacons counts every tagged beacon, built or ghosted, including ones not matched
            // to any patch.
            ourBeacons = OurBeaconPositions(f).Count;
            var rows = new Dictionary<int, OreRow>();
            foreach (var p in Patches(f))
            {
                OreRow r;
                // Rows are keyed by ore item, so patches of different vein types that yield the
                // same item share one row. The row is named by the first patch seen, and the name
                // falls back to the vein type.
                if (!rows.TryGetValue(p.Ore, out r))
                    rows[p.Ore] = r = new OreRow { Ore = p.Ore, Name = LDB.items.Select(p.Ore)?.name ?? p.Type.ToString() };
                switch (p.State)
                {
                    case PatchState.ToMark: r.ToMark++; break;
                    case PatchState.Marked: r.Marked++; break;
                    case PatchState.Covered: r.Covered++; break;
                    default: r.Mined++; break;      // mined, or gone entirely
                }
            }
            var list = new List<OreRow>(rows.Values);
            // Sorting by item id keeps the window's rows in a fixed order between surveys.
            list.Sort((a, b) => a.Ore.CompareTo(b.Ore));
            return list;
        }

        // wanted(ore): which deposits the player asked for.
        public static string Place(PlanetFactory f, Player player, Func<int, bool> wanted)
        {
            PlanetData planet = f.planet;
            PrefabDesc beaconDesc = LDB.items.Select(BeaconItem)?.prefabDesc;
            if (beaconDesc == null) return L.T("CalraRix: Holo Beacon not found.", "CalraRix：找不到全息信标。");
            // Paired with substations only when the substation is a power node.
            PrefabDesc stationDesc = LDB.items.Select(SubstationItem)?.prefabDesc;
            if (stationDesc != null && !stationDesc.isPowerNode) stationDesc = null;

            var placed = new List<Vector3>();
            int marked = 0, funded = 0;
            int byMined = 0, byBuried = 0, marks = 0, noSpot = 0;
            int stationsMarked = 0, noStationSpot = 0, stationsFunded = 0;
            // These counts only shape the report. A ghost is placed whether or not the inventory
            // holds its item, and nothing is taken from the inventory here. Example: with 2
            // beacons in the package and 5 ghosts placed, 3 are reported as waiting.
            int beaconsLeft = player.package.GetItemCount(BeaconItem);
            int stationsLeft = player.package.GetItemCount(SubstationItem);

            foreach (var p in Patches(f))
            {
                if (p.State == PatchState.Mined) { byMined++; continue; }
                if (p.State == PatchState.Covered) { byBuried++; continue; }
                if (p.State == PatchState.Marked) { marks++; continue; }
                if (!wanted(p.Ore)) continue;
                bool near = false;
                foreach (var k in placed) if ((k - p.Center).magnitude < p.Reach + 15f) { near = true; break; }
                // A patch near a ghost placed earlier in this same call is counted with the
                // already-marked ones, so neighbouring patches share one beacon.
                if (near) { marks++; continue; }
                Vector3 spot;
                if (!FindSpot(f, beaconDesc, p.Center, p.Reach, out spot)) { noSpot++; continue; }

                string name = LDB.items.Select(p.Ore)?.name ?? p.Type.ToString();
                // unprotected is zero only when no node is buried; otherwise it is negative. In
                // that case the detail gives open and buried counts: 5 nodes with 2 buried reads
                // "3 nodes open, 2 buried".
                int unprotected = p.Open.Count - p.Nodes.Count;
                string title = L.T("Unmined: " + name, "未开采：" + name);
                string detail;
                if (unprotected == 0)
                    detail = L.T(p.Open.Count + " nodes", p.Open.Count + " 个矿点");
                else
                    detail = L.T(p.Open.Count + " nodes open, " + (p.Nodes.Count - p.Open.Count) + " buried",
                        p.Open.Count + " 个矿点未掩埋，" + (p.Nodes.Count - p.Open.Count) + " 个被掩埋");
                AddGhost(f, beaconDesc, spot, p.Ore, title, detail);
                if (beaconsLeft > 0) { beaconsLeft--; funded++; }
                placed.Add(spot);
                marked++;

                // A substation ghost beside each beacon, where there is room.
                if (stationDesc != null)
                {
                    Vector3 stationSpot;
                    // The search is centred on the beacon's chosen spot, not on the patch centre,
                    // so the pair stays together.
                    if (FindSubstationSpot(f, stationDesc, spot, out stationSpot))
                    {
                        AddPlainGhost(f, stationDesc, SubstationItem, stationSpot);
                        stationsMarked++;
                        if (stationsLeft > 0) { stationsLeft--; stationsFunded++; }
                    }
                    else noStationSpot++;
                }
            }
            // With nothing marked, the message explains why through the skip counts. Patches the
            // player did not ask for are not counted anywhere.
            if (marked == 0)
            {
                string done = L.T("CalraRix: nothing to mark on " + planet.displayName + " (" + byMined
                    + " patches mined, " + byBuried + " buried",
                    "CalraRix：" + planet.displayName + " 没有需要标记的矿脉（" + byMined
                    + " 处已开采，" + byBuried + " 处被地基掩埋");
                if (marks > 0) done += L.T(", " + marks + " already marked", "，" + marks + " 处已标记");
                if (noSpot > 0) done += L.T(", " + noSpot + " with no free spot", "，" + noSpot + " 处没有空位");
                return done + L.T(").", "）。");
            }
            string msg = L.T("CalraRix: " + marked + " unmined patches marked on " + planet.displayName,
                "CalraRix：已在 " + planet.displayName + " 标记 " + marked + " 处未开采矿脉");
            if (stationsMarked > 0)
                msg += L.T(", each with a Satellite Substation (" + stationsMarked + ")",
                    "，各配一座卫星配电站（" + stationsMarked + "）");
            if (funded < marked) msg += L.T("; " + (marked - funded) + " ghosts wait for Holo Beacons", "；" + (marked - funded) + " 个虚影等待全息信标");
            if (stationsFunded < stationsMarked) msg += L.T("; " + (stationsMarked - stationsFunded) + " ghosts wait for Satellite Substations", "；" + (stationsMarked - stationsFunded) + " 个虚影等待卫星配电站");
            if (noStationSpot > 0) msg += L.T("; " + noStationSpot + " beacons had no room for a substation", "；" + noStationSpot + " 个信标旁没有放配电站的空位");
            if (noSpot > 0) msg += L.T("; " + noSpot + " patches had no free spot", "；" + noSpot + " 处没有空位");
            return msg + L.T(".", "。");
        }

        // Removes what this mod put here, refunding only the ones already built
        // (ghosts charged nothing). Marker pins carry the mod's tag, so a pin
        // left by any other mod is never touched.
        public static string Remove(PlanetFactory f, Player player)
        {
            // Substations first: they are recognised by their place beside our
            // beacons, so the beacons must still be there.
            var ours = OurBeaconPositions(f);
            int stations = RemoveSubstations(f, player, ours);
            int ghosts = 0, dismantled = 0;
            for (int i = 1; i < f.prebuildCursor; i++)
            {
                ref PrebuildData p = ref f.prebuildPool[i];
                // Only beacon prebuilds whose content carries the tag are taken. A prebuild with
                // itemRequired 0 already holds its item, so one beacon is handed back; one still
                // waiting for its item is removed without a refund.
                if (p.id != i || p.protoId != BeaconItem || !IsOurs(p.content)) continue;
                bool built = p.itemRequired == 0;
                f.RemovePrebuildWithComponents(i);
                if (built) player.TryAddItemToPackage(BeaconItem, 1, 0, true);
                ghosts++;
            }
            var markers = f.digitalSystem.markers;
            var stale = new List<int>();
            for (int i = 1; i < markers.cursor; i++)
            {
                MarkerComponent m = markers.buffer[i];
                // Built beacons are found through their markers: a live marker tied to an entity
                // whose tags read exactly the mod's tag. Entity ids are gathered in this pass and
                // dismantled in the next.
                if (m == null || m.id != i || m.entityId <= 0) continue;
                if (f.ReadMarkerTags(i) != Tag) continue;
                stale.Add(m.entityId);
            }
            foreach (int e in stale)
            {
                int item = 0;
                // DismantleFinally reports through item what the entity yields, and only a
                // positive id is added to the package.
                f.DismantleFinally(player, e, ref item);
                if (item > 0) player.TryAddItemToPackage(item, 1, 0, true);
                dismantled++;
            }
            // Prebuild and entity beacons are reported together as a single beacon count.
            if (ghosts + dismantled == 0 && stations == 0)
                return L.T("CalraRix: none of this mod's beacons on " + f.planet.displayName + ".",
                    "CalraRix：" + f.planet.displayName + " 上没有本模组的信标。");
            return L.T("CalraRix: removed " + (ghosts + dismantled) + " beacons and " + stations + " substations on " + f.planet.displayName + ".",
                "CalraRix：已移除 " + f.planet.displayName + " 上的 " + (ghosts + dismantled) + " 个信标和 " + stations + " 座配电站。");
        }

        // A substation is ours when it stands on one of the spots tried
        // around one of our beacons (see FindSubstationSpot).
        private static bool IsOurSubstation(PlanetFactory f, Vector3 pos, List<Vector3> beacons)
        {
            // Ground only scales a direction by the terrain height, so a substation placed by
            // FindSubstationSpot lies exactly along one of the 24 directions tried there. The gap
            // between unit directions times the radius is roughly the surface distance, and a gap
            // under 0.3 m is a match; on a 200 m planet that is a unit-vector gap under 0.0015.
            float radius = f.planet.realRadius;
            Vector3 dir = pos.normalized;
            foreach (Vector3 b in beacons)
            {
                // Beacons farther than the outer ring plus 3 m (15 m with rings of 6, 9 and 12)
                // cannot own this spot, so they are skipped before the direction tests.
                if ((b - pos).magnitude > SubDistances[SubDistances.Length - 1] + 3f) continue;
                foreach (float d in SubDistances)
                    for (int k = 0; k < 8; k++)
                        if ((Around(b, radius, k * Mathf.PI / 4f, d) - dir).magnitude * radius < 0.3f)
                            return true;
            }
            return false;
        }

        // Our prebuilds carry the tag on the second line of their content.
        private static bool IsOurs(string content)
        {
            if (string.IsNullOrEmpty(content)) return false;
            // Content written by AddGhost starts with a newline, so the split yields an empty
            // first line and the tag as the second. Any other layout returns false.
            var lines = content.Split('\n');
            return lines.Length > 1 && lines[1] == Tag;
        }

        private static int RemoveSubstations(PlanetFactory f, Player player, List<Vector3> beacons)
        {
            // With no beacons there are no ring spots to match, so nothing is removed.
            if (beacons.Count == 0) return 0;
            int n = 0;
            for (int i = 1; i < f.prebuildCursor; i++)
            {
                ref PrebuildData p = ref f.prebuildPool[i];
                if (p.id != i || p.protoId != SubstationItem || !IsOurSubstation(f, p.pos, beacons)) continue;
                // Prebuild substations are refunded by the same rule as beacons: only when
                // itemRequired is 0.
                bool built = p.itemRequired == 0;
                f.RemovePrebuildWithComponents(i);
                if (built) player.TryAddItemToPackage(SubstationItem, 1, 0, true);
                n++;
            }
            // collected first: dismantling changes the entity pool under the loop
            var stale = new List<int>();
            for (int i = 1; i < f.entityCursor; i++)
                if (f.entityPool[i].id == i && f.entityPool[i].protoId == SubstationItem && IsOurSubstation(f, f.entityPool[i].pos, beacons))
                    stale.Add(i);
            foreach (int e in stale)
            {
                int item = 0;
                f.DismantleFinally(player, e, ref item);
                if (item > 0) player.TryAddItemToPackage(item, 1, 0, true);
                n++;
            }
            return n;
        }

        // Every beacon of this mod on the planet, built and ghosted: used to
        // find their substations and to tell which patches are already marked.
        private static List<Vector3> OurBeaconPositions(PlanetFactory f)
        {
            var result = new List<Vector3>();
            // Unbuilt beacons are recognised by their content tag. Built ones are recognised by
            // their marker tag and take the position of the marker's entity.
            for (int i = 1; i < f.prebuildCursor; i++)
            {
                ref PrebuildData p = ref f.prebuildPool[i];
                if (p.id == i && p.protoId == BeaconItem && IsOurs(p.content)) result.Add(p.pos);
            }
            var markers = f.digitalSystem.markers;
            for (int i = 1; i < markers.cursor; i++)
            {
                MarkerComponent m = markers.buffer[i];
                if (m == null || m.id != i || m.entityId <= 0) continue;
                if (f.ReadMarkerTags(i) != Tag) continue;
                result.Add(f.entityPool[m.entityId].pos);
            }
            return result;
        }

        /// <summary>
        /// A node more than 25 m under the planet's radius counts as buried. On a 200 m planet, a
        /// node 170 m from the centre is buried and one at 180 m is not.
        /// </summary>
        private static bool Buried(PlanetFactory f, Vector3 pos)
            => pos.magnitude < f.planet.realRadius - 25f;

        // Candidate positions on rings 3 to 15 m beyond the patch's reach,
        // eight per ring: the first on usable ground, clear of veins, entities
        // and prebuilds, and free of build colliders.
        private static bool FindSpot(PlanetFactory f, PrefabDesc desc, Vector3 center, float reach, out Vector3 pos)
        {
            float radius = f.planet.realRadius;
            // Rings run from reach + 3 to reach + 15 in 4 m steps: four rings of eight directions.
            // Example: reach 10 gives rings at 13, 17, 21 and 25 m, tried nearest first, each at
            // 0°, 45°, …, 315°.
            for (float d = reach + Clearance; d <= reach + Clearance + 12f; d += 4f)
                for (int k = 0; k < 8; k++)
                {
                    if (!Ground(f, Around(center, radius, k * Mathf.PI / 4f, d), out Vector3 cand)) continue;
                    // Clear keeps 3 m from veins and 4 m from entities and prebuilds. Overlaps
                    // then tests the beacon's build colliders against the physics scene.
                    if (!Clear(f, cand, Clearance, EntityClearance) || Overlaps(f, desc, cand)) continue;
                    pos = cand;
                    return true;
                }
            pos = default;
            return false;
        }

        // Beside the beacon, on the rings of SubDistances, nearest first,
        // staying 2 m inside the substation's power cover radius.
        private static bool FindSubstationSpot(PlanetFactory f, PrefabDesc desc, Vector3 beacon, out Vector3 pos)
        {
            float radius = f.planet.realRadius;
            foreach (float d in SubDistances)
            {
                // Rings are ascending, so the first ring beyond the cover radius minus 2 ends the
                // search. With a cover radius of 11, rings 6 and 9 are tried and 12 is not; a
                // radius of 0 sets no limit.
                if (desc.powerCoverRadius > 0f && d > desc.powerCoverRadius - 2f) break;
                for (int k = 0; k < 8; k++)
                {
                    Vector3 cand = Around(beacon, radius, k * Mathf.PI / 4f, d);
                    // Ground rewrites cand with the terrain point along the same direction, and
                    // IsOurSubstation relies on that.
                    if (!Ground(f, cand, out cand)) continue;
                    // The substation keeps wider margins than the beacon: 4.5 m from veins and 5 m
                    // from entities and prebuilds.
                    if (!Clear(f, cand, SubVeinClearance, SubEntityClearance) || Overlaps(f, desc, cand)) continue;
                    pos = cand;
                    return true;
                }
            }
            pos = default;
            return false;
        }

        private static Vector3 Around(Vector3 center, float r, float a, float dist)
        {
            // Only the direction of center is used. t is a tangent there, built from world up
            // unless center lies almost along world up, where the cross product would vanish; in
            // that case world forward is used.
            Vector3 up = center.normalized;
            Vector3 t = Vector3.Cross(Vector3.up, up);
            if (t.sqrMagnitude < 1e-4f) t = Vector3.Cross(Vector3.forward, up);
            t.Normalize();
            // The offset is taken in the tangent plane at radius r and the result is normalised.
            // The return is therefore a unit direction whose surface distance from center is close
            // to dist while dist is small against r. Angle a turns from t towards up × t.
            return (up * r + (t * Mathf.Cos(a) + Vector3.Cross(up, t) * Mathf.Sin(a)) * dist).normalized;
        }

        // Ground position at a direction, or false where, on a planet with
        // water, the ground lies below sea level.
        private static bool Ground(PlanetFactory f, Vector3 dir, out Vector3 p)
        {
            PlanetData planet = f.planet;
            // dir must be a unit vector, as Around returns, for p to land at height h.
            float h = planet.data.QueryModifiedHeight(dir);
            p = dir * h;
            // On a planet without water any ground is accepted. Otherwise, heights more than 0.1 m
            // under the radius are refused.
            return planet.waterItemId == 0 || h >= planet.realRadius - 0.1f;
        }

        // True where one of desc's build colliders, placed at pos, overlaps
        // another build collider.
        private static bool Overlaps(PlanetFactory f, PrefabDesc desc, Vector3 pos)
        {
            PlanetPhysics physics = f.planet.physics;
            if (physics == null || desc.buildColliders == null) return false; // let the builder decide
            Quaternion rot = Maths.SphericalRotation(pos, 0f);
            ColliderData hit = default;
            foreach (ColliderData c in desc.buildColliders)
            {
                // Each collider box is placed in world space with the same rotation the ghost will
                // get, so the test matches where the building will stand.
                Vector3 at = pos + rot * c.pos;
                Quaternion q = rot * c.q;
                // Hits is one shared buffer, so at most 64 colliders are seen per box. A hit
                // counts only if the planet's physics maps it to collider data marked for
                // building.
                int count = Physics.OverlapBoxNonAlloc(at, c.ext, Hits, q,
                    (1 << 11) | (1 << 17) | (1 << 18), QueryTriggerInteraction.Collide);
                for (int i = 0; i < count; i++)
                    if (physics.GetColliderData(Hits[i], ref hit) && hit.isForBuild) return true;
            }
            return false;
        }

        private static bool Clear(PlanetFactory f, Vector3 p, float veinClearance, float entityClearance)
        {
            // Squared distances avoid square roots. Every live vein, entity and prebuild on the
            // planet is scanned for each candidate.
            float veinSq = veinClearance * veinClearance, entSq = entityClearance * entityClearance;
            for (int i = 1; i < f.veinCursor; i++)
                if (f.veinPool[i].id == i && (f.veinPool[i].pos - p).sqrMagnitude < veinSq) return false;
            for (int i = 1; i < f.entityCursor; i++)
                if (f.entityPool[i].id == i && (f.entityPool[i].pos - p).sqrMagnitude < entSq) return false;
            for (int i = 1; i < f.prebuildCursor; i++)
                if (f.prebuildPool[i].id == i && (f.prebuildPool[i].pos - p).sqrMagnitude < entSq) return false;
            return true;
        }

        private static void AddPlainGhost(PlanetFactory f, PrefabDesc desc, int itemId, Vector3 pos)
        {
            Quaternion rot = Maths.SphericalRotation(pos, 0f);
            // No content is written, so substation ghosts carry no tag and are later told apart
            // only by position.
            var ghost = new PrebuildData
            {
                isDestroyed = false,
                protoId = (short)itemId,
                modelIndex = (short)desc.modelIndex,
                pos = pos, pos2 = pos, rot = rot, rot2 = rot,
                itemRequired = 1 // ghost: still waits for its item
            };
            f.AddPrebuildDataWithComponents(ghost);
        }

        private static void AddGhost(PlanetFactory f, PrefabDesc desc, Vector3 pos, int icon, string title, string detail)
        {
            Quaternion rot = Maths.SphericalRotation(pos, 0f);
            var ghost = new PrebuildData
            {
                isDestroyed = false,
                protoId = BeaconItem,
                modelIndex = (short)desc.modelIndex,
                pos = pos, pos2 = pos, rot = rot, rot2 = rot
            };
            ghost.InitParametersArray(0x800);
            ghost.parameters[0] = 83;
            // Marker height and radius are stored as hundredths rounded to the nearest: 1.234
            // becomes 123.
            ghost.parameters[1] = (int)(desc.markerPointDefaultHeight * 100f + 0.5f);
            ghost.parameters[2] = (int)(desc.markerPointDefaultRadius * 100f + 0.5f);
            ghost.parameters[3] = 2;
            ghost.parameters[4] = 2;
            ghost.parameters[5] = icon;
            ghost.parameters[47] = detail.Length;
            // The content begins with an empty line and then the tag, which is the layout IsOurs
            // checks. The escaped title and detail follow.
            ghost.content = "\n" + Tag + "\n" + BuildingParameters.ContentEscape(title) + "\n" + BuildingParameters.ContentEscape(detail);
            ghost.itemRequired = 1; // ghost: still waits for its item
            f.AddPrebuildDataWithComponents(ghost);
        }
    }
}
