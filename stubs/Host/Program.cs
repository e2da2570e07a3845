/*
 * Host example: does the BepInEx loader's and the game's part, so that CalraRix can be started
 * and used here. It creates the class that carries [BepInPlugin] in CalraRix.dll and calls its
 * Awake, keeps a running game with the game UI up and a player, and runs frames as the game and
 * Unity do: VFInput.OnUpdate, then the plugin's Update and OnGUI. A script on standard input
 * drives it, one command a line; README.md lists the commands. OnDestroy runs at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;

public static class Host
{
    private static BaseUnityPlugin plugin;
    private static readonly List<KeyCode> keys = new List<KeyCode>();
    private static int planets;

    public static void Main()
    {
        Start();
        string line;
        while ((line = Console.ReadLine()) != null) Do(line);
        Stop();
    }

    /// <summary>The loader's start, with a running game, the game UI up and a new player; no planet yet.</summary>
    public static void Start()
    {
        Stop();
        GameMain.isRunning = true; GameMain.isPaused = false;
        GameMain.data = new GameData();
        GameMain.mainPlayer = new Player();
        GameMain.localPlanet = null;
        UIRoot.instance = new UIRoot();
        UIRoot.instance.uiGame.active = true;
        Type type = Assembly.Load("CalraRix").GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
        plugin = (BaseUnityPlugin)Activator.CreateInstance(type);
        Call("Awake");
    }

    public static void Stop()
    {
        if (plugin != null) Call("OnDestroy");
        plugin = null;
    }

    private static void Call(string method)
        => plugin.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);

    public static PlanetFactory Factory => GameMain.localPlanet.factory;

    public static void Frame()
    {
        Input.SetKeys(keys);
        keys.Clear();
        GUI.Lines.Clear();
        VFInput.OnUpdate();
        Call("Update");
        Call("OnGUI");
        GUI.Click = null;
        Input.SetKeys(new KeyCode[0]); // released, so a key in the next frame is a new press
    }

    public static void Do(string line)
    {
        string[] a = line.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0) return;
        try
        {
            switch (a[0])
            {
                case "planet": GameMain.localPlanet = new PlanetData(++planets, a[1], F(a[2]), a.Length > 3 ? int.Parse(a[3]) : 0); break;
                case "vein": Factory.AddVein(Enum.Parse<EVeinType>(a[1]), int.Parse(a[2]), V(a, 3), a.Length > 6 ? int.Parse(a[6]) : 0); break;
                case "building": Factory.AddEntity(int.Parse(a[1]), V(a, 2)); break;
                case "item": GameMain.mainPlayer.package.AddItem(int.Parse(a[1]), int.Parse(a[2])); break;
                case "key": keys.AddRange(a.Skip(1).Select(Enum.Parse<KeyCode>)); break;
                case "click": GUI.Click = string.Join(" ", a.Skip(1)); break;
                case "mouse": Input.mousePosition = new Vector3(F(a[1]), F(a[2]), 0); break;
                case "frame":
                    for (int i = a.Length > 1 ? int.Parse(a[1]) : 1; i > 0; i--) Frame();
                    GUI.Lines.ForEach(Console.WriteLine);
                    if (VFInput.inputBlocked) Console.WriteLine("(the game's input is held back)");
                    break;
                case "wait": Time.unscaledTime += F(a[1]); break;
                case "drones": Factory.Drones(GameMain.mainPlayer); break;
                case "show": Show(); break;
                case "lang": Localization.isZHCN = a[1] == "zh"; break;
                case "pause": GameMain.isPaused = a[1] == "on"; break;
                case "config": plugin.Config.Entries.First(e => e.Key == a[1]).SetSerializedValue(string.Join(" ", a.Skip(2))); break;
                default: throw new FormatException("unknown command");
            }
        }
        catch (Exception e) when (!(e is TargetInvocationException))
        {
            Console.WriteLine($"? can't read \"{line}\": {e.Message}");
        }
    }

    private static float F(string s) => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
    private static Vector3 V(string[] a, int i) => new Vector3(F(a[i]), F(a[i + 1]), F(a[i + 2]));

    private static void Show()
    {
        PlanetFactory f = Factory;
        for (int i = 1; i < f.prebuildCursor; i++)
        {
            PrebuildData p = f.prebuildPool[i];
            if (p.id == i) Console.WriteLine($"ghost {i}: item {p.protoId} at {p.pos} itemRequired {p.itemRequired} content {p.content?.Replace("\n", " | ")}");
        }
        for (int i = 1; i < f.entityCursor; i++)
        {
            EntityData e = f.entityPool[i];
            if (e.id == i) Console.WriteLine($"building {i}: item {e.protoId} at {e.pos}" + (e.markerId > 0 ? " marker tags " + f.ReadMarkerTags(e.markerId) : ""));
        }
        Console.WriteLine("package: " + GameMain.mainPlayer.package);
    }
}
