using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Components.UI.Config
{
    /// <summary>
    /// The folders the program's file browsers open, by shortcut.
    /// </summary>
    public static class DirectoryProperties
    {
        public enum ShortcutType
        {
            VSE_FLARES,
            LIVESETS,
            LAST_USED_PROJECT,
            shortcut_static_flare,
            imagesfolder,
            files,
            Graphics,
            Local,
        }

        private static readonly Dictionary<ShortcutType, List<KeyValuePair<string, string>>> ms_directories = new Dictionary<ShortcutType, List<KeyValuePair<string, string>>>();

        /// <summary>
        /// Sets the shortcut's folder of that name, replacing one of the same name.
        /// </summary>
        public static void SetProperties(ShortcutType type, string path, string name)
        {
            lock (ms_directories)
            {
                if (!ms_directories.TryGetValue(type, out var list))
                {
                    ms_directories[type] = list = new List<KeyValuePair<string, string>>();
                }
                int index = list.FindIndex(entry => entry.Key == name);
                var item = new KeyValuePair<string, string>(name, path);
                if (index < 0) list.Add(item);
                else list[index] = item;
            }
        }

        /// <summary>
        /// The shortcut's first folder, or an empty string when it has none.
        /// </summary>
        public static string GetFirstDirectory(ShortcutType type)
        {
            lock (ms_directories)
            {
                return ms_directories.TryGetValue(type, out var list) && list.Count > 0 ? list[0].Value : string.Empty;
            }
        }

        /// <summary>
        /// The shortcut's folders, in the order they were set.
        /// </summary>
        public static List<string> GetDirectories(ShortcutType type)
        {
            lock (ms_directories)
            {
                return ms_directories.TryGetValue(type, out var list) ? list.Select(entry => entry.Value).ToList() : new List<string>();
            }
        }

        /// <summary>
        /// Registers every &lt;directory shortcut="..." name="..." path="..."/&gt; below the
        /// &lt;directories&gt; elements of the XML that are for the module or for every module;
        /// environment variables in the path are expanded and unknown shortcuts passed over.
        /// </summary>
        internal static void Register(XElement root, string module)
        {
            var sections = root.DescendantsAndSelf("directories")
                .Where(d => d.Attribute("module") == null || (string)d.Attribute("module") == module);
            foreach (XElement directory in sections.Elements("directory"))
            {
                if (Enum.TryParse((string)directory.Attribute("shortcut"), out ShortcutType type))
                {
                    string path = Environment.ExpandEnvironmentVariables((string)directory.Attribute("path") ?? string.Empty);
                    SetProperties(type, path, (string)directory.Attribute("name") ?? string.Empty);
                }
            }
        }
    }

    /// <summary>
    /// Reads a product's configuration XML for one module and registers its directories.
    /// </summary>
    public class ConfigParser
    {
        private readonly string m_module;

        public ConfigParser(string module)
        {
            m_module = module;
        }

        public void Parse(XElement config)
        {
            DirectoryProperties.Register(config, m_module);
        }
    }

    /// <summary>
    /// Reads the extension files that add folders to the program's shortcuts.
    /// </summary>
    public class ExtensionHandler
    {
        private static readonly ExtensionHandler ms_instance = new ExtensionHandler();

        public static ExtensionHandler GetExtensionHandler()
        {
            return ms_instance;
        }

        /// <summary>
        /// Registers the directories the file names, for every module.
        /// </summary>
        public void ParseExtensionsXML(string path)
        {
            DirectoryProperties.Register(XElement.Load(path), null);
        }
    }
}
