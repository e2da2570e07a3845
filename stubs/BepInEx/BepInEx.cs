/*
 * Stand-in for the BepInEx loader (BepInEx.dll), which can't be had here: the plugin attributes,
 * the plugin base class with its log and config file, config entries and keyboard shortcuts, as
 * CalraRix and the host example use them. The config file lives at BepInEx/config/<GUID>.cfg under
 * the working folder and is written whenever an entry is bound or changed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute
    {
        public string ProcessName;
        public BepInProcess(string processName) { ProcessName = processName; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        // As the loader does: named after the class's BepInPlugin attribute.
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string name;
        public ManualLogSource(string name) { this.name = name; }
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{name}] {data}");
        public void LogError(object data) => Console.WriteLine($"[Error  :{name}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<string, string> stored = new Dictionary<string, string>(); // "section/key" → text
        public List<ConfigEntryBase> Entries { get; } = new List<ConfigEntryBase>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && eq > 0) stored[section + "/" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        /// <summary>
        /// Each call adds a new entry, even for a section and key already bound, so one setting can
        /// be written twice; BepInEx instead returns the entry it already holds for that key.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>(this, section, key, description, defaultValue);
            if (stored.TryGetValue(section + "/" + key, out string text)) entry.Read(text);
            Entries.Add(entry);
            Save();
            return entry;
        }

        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, Entries.GroupBy(e => e.Section).SelectMany(g => new[] { "[" + g.Key + "]" }
                .Concat(g.SelectMany(e => new[] { "", "# " + e.Description, e.Key + " = " + e.GetSerializedValue() })).Append("")));
        }
    }

    public abstract class ConfigEntryBase
    {
        public string Section { get; protected set; }
        public string Key { get; protected set; }
        public string Description { get; protected set; }
        public abstract string GetSerializedValue();
        /// <summary>Sets the value from its text, as a configuration manager does.</summary>
        public abstract void SetSerializedValue(string text);
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile file;
        private T value;
        public event EventHandler SettingChanged;

        internal ConfigEntry(ConfigFile file, string section, string key, string description, T defaultValue)
        {
            this.file = file; Section = section; Key = key; Description = description; value = defaultValue;
        }

        public T Value
        {
            get => value;
            set
            {
                if (Equals(this.value, value)) return;
                this.value = value;
                file.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal void Read(string text) { value = Parse(text); }
        public override void SetSerializedValue(string text) { Value = Parse(text); }
        public override string GetSerializedValue() => value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value?.ToString();

        /// <summary>
        /// Only float and KeyboardShortcut are parsed, and any other T must be string: a stored
        /// bool or int value fails the cast here, whereas BepInEx converts those types too.
        /// </summary>
        private static T Parse(string text) => (T)(typeof(T) == typeof(float) ? float.Parse(text, CultureInfo.InvariantCulture)
            : typeof(T) == typeof(KeyboardShortcut) ? KeyboardShortcut.Deserialize(text) : (object)text);
    }

    public struct KeyboardShortcut
    {
        private static readonly KeyCode[] ModifierKeys =
            { KeyCode.LeftShift, KeyCode.RightShift, KeyCode.LeftControl, KeyCode.RightControl, KeyCode.LeftAlt, KeyCode.RightAlt };

        public KeyCode MainKey { get; }
        public KeyCode[] Modifiers { get; }

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers) { MainKey = mainKey; Modifiers = modifiers; }

        // The main key goes down this frame while all of the modifiers, and no other modifier key, are held.
        public bool IsDown()
        {
            if (!Input.GetKeyDown(MainKey)) return false;
            foreach (KeyCode k in ModifierKeys)
                if (Input.GetKey(k) != Modifiers.Contains(k)) return false;
            return true;
        }

        public override string ToString() => string.Join(" + ", new[] { MainKey }.Concat(Modifiers));

        public static KeyboardShortcut Deserialize(string text)
        {
            // A name that KeyCode does not define makes Enum.Parse throw here; BepInEx logs the
            // error and returns an empty shortcut instead.
            KeyCode[] keys = text.Split('+').Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k.Trim())).ToArray();
            return new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
        }
    }
}
