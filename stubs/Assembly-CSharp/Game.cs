/*
 * Stand-in for the game's own assembly (Assembly-CSharp.dll), which can't be had here. It holds
 * the classes and members that CalraRix calls, working on the state that the host example or a
 * test sets up, plus what setting that state up takes: veins, buildings and one drones step.
 * No game is rebuilt: there is one local planet, no rendering and no logistics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class GameMain
{
    public static bool isRunning, isPaused;
    public static GameData data;
    public static Player mainPlayer;
    public static PlanetData localPlanet;
}

public class GameData
{
}

public class UIRoot
{
    public static UIRoot instance;
    public UIGame uiGame = new UIGame();
}

public class UIGame
{
    public bool active;
}

public static class Localization
{
    public static bool isZHCN; // the game runs in Chinese
}

public static class UIRealtimeTip
{
    public static void Popup(string text, bool sound, int delay) => Console.WriteLine("[Popup] " + text);
}

public static class VFInput
{
    public static bool escape;       // Escape went down this frame
    public static bool inputBlocked; // set while a mod's window holds the game's input back

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void OnUpdate() { escape = Input.GetKeyDown(KeyCode.Escape); }

    public static void UseEscape() { escape = false; }
}

public enum EVeinType { None, Iron, Copper, Silicium, Titanium, Stone, Coal }

public struct VeinData
{
    public int id, groupIndex, minerCount;
    public EVeinType type;
    public Vector3 pos;
}

public struct EntityData
{
    public int id, protoId, markerId;
    public Vector3 pos;
    public List<Collider> colliders;
}

public struct PrebuildData
{
    public int id, itemRequired;
    public short protoId, modelIndex;
    public bool isDestroyed;
    public Vector3 pos, pos2;
    public Quaternion rot, rot2;
    public int[] parameters;
    public string content;
    public void InitParametersArray(int length) { parameters = new int[length]; }
}

public class MarkerComponent
{
    public int id, entityId;
    public string content;
}

public class MarkerPool
{
    public MarkerComponent[] buffer = new MarkerComponent[8];
    public int cursor = 1;
}

public class DigitalSystem
{
    public MarkerPool markers = new MarkerPool();
}

public struct ColliderData
{
    public Vector3 pos, ext;
    public Quaternion q;
    public bool isForBuild;
}

public class PrefabDesc
{
    public int modelIndex;
    public bool isPowerNode;
    public float powerCoverRadius, markerPointDefaultHeight, markerPointDefaultRadius;
    public ColliderData[] buildColliders;
}

public class Proto
{
    public int ID;
    public string name;
}

public class ItemProto : Proto
{
    public PrefabDesc prefabDesc;
}

public class VeinProto : Proto
{
    public int MiningItem;
}

public class ProtoSet<T> where T : Proto
{
    private readonly Dictionary<int, T> byId;
    public ProtoSet(params T[] protos) { byId = protos.ToDictionary(p => p.ID); }
    public T Select(int id) => byId.TryGetValue(id, out T p) ? p : null;
}

public static class LDB
{
    private static ColliderData[] Box(float halfWidth, float halfHeight)
        => new[] { new ColliderData { pos = new Vector3(0, halfHeight, 0), ext = new Vector3(halfWidth, halfHeight, halfWidth), q = Quaternion.identity, isForBuild = true } };

    public static ProtoSet<VeinProto> veins = new ProtoSet<VeinProto>(
        Enumerable.Range(1, 6).Select(i => new VeinProto { ID = i, name = ((EVeinType)i).ToString(), MiningItem = 1000 + i }).ToArray());

    public static ProtoSet<ItemProto> items = new ProtoSet<ItemProto>(
        new ItemProto { ID = 1001, name = "Iron Ore" },
        new ItemProto { ID = 1002, name = "Copper Ore" },
        new ItemProto { ID = 1003, name = "Silicon Ore" },
        new ItemProto { ID = 1004, name = "Titanium Ore" },
        new ItemProto { ID = 1005, name = "Stone" },
        new ItemProto { ID = 1006, name = "Coal" },
        new ItemProto { ID = 2401, name = "Holo Beacon", prefabDesc = new PrefabDesc
            { modelIndex = 1, markerPointDefaultHeight = 6.5f, markerPointDefaultRadius = 1.5f, buildColliders = Box(0.5f, 3f) } },
        new ItemProto { ID = 2212, name = "Satellite Substation", prefabDesc = new PrefabDesc
            { modelIndex = 2, isPowerNode = true, powerCoverRadius = 20f, buildColliders = Box(1.5f, 4f) } },
        new ItemProto { ID = 2104, name = "Interstellar Logistics Station", prefabDesc = new PrefabDesc
            { modelIndex = 3, buildColliders = Box(15f, 10f) } });
}

public class StorageComponent
{
    private readonly SortedDictionary<int, int> counts = new SortedDictionary<int, int>();
    public int GetItemCount(int itemId) => counts.TryGetValue(itemId, out int n) ? n : 0;
    public void AddItem(int itemId, int count) { counts[itemId] = GetItemCount(itemId) + count; }

    public int TakeItem(int itemId, int count)
    {
        int taken = Math.Min(count, GetItemCount(itemId));
        counts[itemId] = GetItemCount(itemId) - taken;
        return taken;
    }

    public override string ToString() => string.Join(", ", counts.Where(c => c.Value > 0).Select(c => c.Key + " x" + c.Value));
}

public class Player
{
    public StorageComponent package = new StorageComponent();

    public int TryAddItemToPackage(int itemId, int count, int itemInc, bool throwTrash)
    {
        package.AddItem(itemId, count);
        return count;
    }
}

public static class Maths
{
    // Local up along the planet's normal at pos, then turned by angle degrees about it.
    public static Quaternion SphericalRotation(Vector3 pos, float angle)
        => Quaternion.FromToRotation(Vector3.up, pos) * Quaternion.AngleAxis(angle, Vector3.up);
}

public struct BuildingParameters
{
    // Backslash and newline are escaped, so the content's own lines hold.
    public static string ContentEscape(string text) => text.Replace("\\", "\\\\").Replace("\n", "\\n");
}

public class PlanetRawData
{
    private readonly float radius;
    private readonly List<(Vector3 dir, float reach, float height)> lows = new List<(Vector3, float, float)>();
    public PlanetRawData(float radius) { this.radius = radius; }

    /// <summary>Sets the ground to height within reach metres of the point above pos.</summary>
    public void Lower(Vector3 pos, float reach, float height) { lows.Add((pos.normalized, reach, height)); }

    // The ground along a unit direction: the radius, or lower where lower ground was set up.
    public float QueryModifiedHeight(Vector3 dir)
    {
        float h = radius;
        foreach (var l in lows)
            if ((l.dir - dir).magnitude * radius < l.reach) h = Mathf.Min(h, l.height);
        return h;
    }
}

public class PlanetPhysics
{
    private readonly Dictionary<Collider, ColliderData> data = new Dictionary<Collider, ColliderData>();

    // The physics scene holds the local planet's colliders only.
    public PlanetPhysics() { Physics.Colliders.Clear(); }

    public bool GetColliderData(Collider c, ref ColliderData cd) => data.TryGetValue(c, out cd);

    internal List<Collider> Add(Vector3 pos, Quaternion rot, ColliderData[] boxes)
    {
        var added = new List<Collider>();
        foreach (var b in boxes ?? new ColliderData[0])
        {
            var c = new Collider { center = pos + rot * b.pos, rotation = rot * b.q, extents = b.ext, layer = 11 };
            data[c] = b;
            Physics.Colliders.Add(c);
            added.Add(c);
        }
        return added;
    }

    internal void Remove(List<Collider> colliders)
    {
        foreach (var c in colliders) { data.Remove(c); Physics.Colliders.Remove(c); }
    }
}

public class PlanetData
{
    public int id, waterItemId;
    public string displayName;
    public float realRadius;
    public PlanetRawData data;
    public PlanetPhysics physics = new PlanetPhysics();
    public PlanetFactory factory;

    public PlanetData(int id, string displayName, float realRadius, int waterItemId)
    {
        this.id = id; this.displayName = displayName; this.realRadius = realRadius; this.waterItemId = waterItemId;
        data = new PlanetRawData(realRadius);
        factory = new PlanetFactory(this);
    }
}

public class PlanetFactory
{
    public PlanetData planet;
    public int planetId;
    public VeinData[] veinPool = new VeinData[8];
    public PrebuildData[] prebuildPool = new PrebuildData[8];
    public EntityData[] entityPool = new EntityData[8];
    public int veinCursor = 1, prebuildCursor = 1, entityCursor = 1;
    public DigitalSystem digitalSystem = new DigitalSystem();

    public PlanetFactory(PlanetData planet) { this.planet = planet; planetId = planet.id; }

    // Slot 0 stays unused; a new slot gets the cursor as its id, and the pool doubles when full.
    private static int NewSlot<T>(ref T[] pool, ref int cursor)
    {
        if (cursor == pool.Length) Array.Resize(ref pool, pool.Length * 2);
        return cursor++;
    }

    public int AddVein(EVeinType type, int groupIndex, Vector3 pos, int minerCount)
    {
        int id = NewSlot(ref veinPool, ref veinCursor);
        veinPool[id] = new VeinData { id = id, type = type, groupIndex = groupIndex, pos = pos, minerCount = minerCount };
        return id;
    }

    public int AddPrebuildDataWithComponents(PrebuildData prebuild)
    {
        int id = NewSlot(ref prebuildPool, ref prebuildCursor);
        prebuild.id = id;
        prebuildPool[id] = prebuild;
        return id;
    }

    public void RemovePrebuildWithComponents(int id) { prebuildPool[id] = default; }

    /// <summary>A finished building, with its prefab's build colliders; a Holo Beacon gets a marker
    /// that carries content.</summary>
    public int AddEntity(int protoId, Vector3 pos, string content = null)
    {
        int id = NewSlot(ref entityPool, ref entityCursor);
        var colliders = planet.physics.Add(pos, Maths.SphericalRotation(pos, 0f), LDB.items.Select(protoId)?.prefabDesc?.buildColliders);
        entityPool[id] = new EntityData { id = id, protoId = protoId, pos = pos, colliders = colliders };
        if (protoId == 2401)
        {
            var markers = digitalSystem.markers;
            int m = NewSlot(ref markers.buffer, ref markers.cursor);
            markers.buffer[m] = new MarkerComponent { id = m, entityId = id, content = content };
            entityPool[id].markerId = m;
        }
        return id;
    }

    // Takes the building away with its marker and colliders, and tells its item; the caller refunds it.
    public void DismantleFinally(Player player, int entityId, ref int itemId)
    {
        EntityData e = entityPool[entityId];
        itemId = e.protoId;
        if (e.markerId > 0) digitalSystem.markers.buffer[e.markerId] = null;
        planet.physics.Remove(e.colliders);
        entityPool[entityId] = default;
    }

    // The second line of the marker's content, where a beacon keeps its tag.
    public string ReadMarkerTags(int markerId)
    {
        string[] lines = digitalSystem.markers.buffer[markerId]?.content?.Split('\n');
        return lines != null && lines.Length > 1 ? lines[1] : "";
    }

    /// <summary>One drones step: ghosts that hold their item are built, then ghosts still waiting
    /// take their item from the player's package where it has one.</summary>
    public void Drones(Player player)
    {
        for (int i = 1; i < prebuildCursor; i++)
            if (prebuildPool[i].id == i && prebuildPool[i].itemRequired == 0)
            {
                AddEntity(prebuildPool[i].protoId, prebuildPool[i].pos, prebuildPool[i].content);
                RemovePrebuildWithComponents(i);
            }
        for (int i = 1; i < prebuildCursor; i++)
            if (prebuildPool[i].id == i && player.package.TakeItem(prebuildPool[i].protoId, 1) == 1)
                prebuildPool[i].itemRequired = 0;
    }
}
