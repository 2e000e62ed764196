// Stand-in for the BepInEx plug-in loader: called members only. The config is a plain text file,
// saved on each set and read back on Bind.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }

        /// <summary>
        /// The version argument is dropped in this stub; BepInEx keeps it as the plug-in's Version.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; set; }
    }

    public static class Paths
    {
        /// <summary>
        /// Relative to the working directory in this stub; in BepInEx this folder lies under the
        /// game's BepInEx root.
        /// </summary>
        public static string ConfigPath = Path.Combine("BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static readonly Dictionary<string, PluginInfo> PluginInfos = new Dictionary<string, PluginInfo>();

        // Registers each plug-in class of the assembly and creates it, which calls its Awake.
        public static void Start(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes().Where(type => type.IsDefined(typeof(BepInPlugin))))
            {
                BepInPlugin metadata = type.GetCustomAttribute<BepInPlugin>();
                PluginInfos[metadata.GUID] = new PluginInfo { Metadata = metadata };
                // Each plug-in gets its own object here, whereas BepInEx adds every plug-in to one
                // shared manager object.
                new GameObject(metadata.Name).AddComponent(type);
            }
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string m_path;
        private readonly Dictionary<string, string> m_saved = new Dictionary<string, string>();
        private readonly List<(string section, string key, Func<object> value)> m_entries = new List<(string, string, Func<object>)>();

        public ConfigFile(string path)
        {
            m_path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string line in File.ReadAllLines(path).Select(line => line.Trim()))
            {
                int equals = line.IndexOf('=');
                if (line.StartsWith("[")) section = line.Trim('[', ']');
                else if (!line.StartsWith("#") && equals > 0) m_saved[section + "." + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue)
        {
            T value = m_saved.TryGetValue(section + "." + key, out string text) ? (T)Read(text, typeof(T)) : defaultValue;
            // Binding one section and key twice adds a second entry here; BepInEx returns the
            // entry already bound.
            ConfigEntry<T> entry = new ConfigEntry<T>(this, value);
            m_entries.Add((section, key, () => entry.Value));
            Save();
            return entry;
        }

        internal void Save()
        {
            StringBuilder text = new StringBuilder();
            foreach (var group in m_entries.GroupBy(entry => entry.section))
            {
                text.AppendLine($"[{group.Key}]");
                foreach (var entry in group)
                {
                    text.AppendLine($"{entry.key} = {Write(entry.value())}");
                }
                text.AppendLine();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(m_path)));
            File.WriteAllText(m_path, text.ToString());
        }

        private static string Write(object value) => value is IFormattable formattable ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString();

        private static object Read(string text, Type type)
        {
            if (type.IsEnum) return Enum.Parse(type, text);
            if (type == typeof(KeyboardShortcut))
            {
                KeyCode[] keys = text.Split('+').Select(key => Enum.Parse<KeyCode>(key.Trim())).ToArray();
                return new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
            }
            if (type == typeof(Vector2))
            {
                float[] xy = text.Trim('(', ')').Split(',').Select(number => float.Parse(number, CultureInfo.InvariantCulture)).ToArray();
                return new Vector2(xy[0], xy[1]);
            }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }

    public class ConfigEntry<T>
    {
        private readonly ConfigFile m_file;
        private T m_value;

        internal ConfigEntry(ConfigFile file, T value)
        {
            m_file = file;
            m_value = value;
        }

        public T Value
        {
            get => m_value;
            set
            {
                // This stub raises no SettingChanged event and saves even an unchanged value;
                // BepInEx raises the event and saves only on a real change.
                m_value = value;
                m_file.Save();
            }
        }
    }

    public struct KeyboardShortcut
    {
        private readonly KeyCode m_mainKey;
        private readonly KeyCode[] m_modifiers;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            m_mainKey = mainKey;
            m_modifiers = modifiers;
        }

        public bool IsPressed() => Input.GetKey(m_mainKey) && m_modifiers.All(Input.GetKey);

        public override string ToString() => string.Join(" + ", m_modifiers.Prepend(m_mainKey));
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string m_sourceName;

        public ManualLogSource(string sourceName)
        {
            m_sourceName = sourceName;
        }

        public void LogInfo(object data)
        {
            Console.WriteLine($"[Info   :{m_sourceName}] {data}");
        }
    }
}
