using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Framework.UI.Localization
{
    /// <summary>
    /// The program's texts, read from the string table that ships inside this library.
    /// </summary>
    public static class LocalizedString
    {
        private static readonly Dictionary<string, string> ms_strings = Load();

        /// <summary>
        /// The text of the key, or the key itself when the table has no such key.
        /// </summary>
        public static string GetStringResource(string key)
        {
            return key != null && ms_strings.TryGetValue(key, out string text) ? text : key;
        }

        private static Dictionary<string, string> Load()
        {
            using (var stream = typeof(LocalizedString).GetTypeInfo().Assembly.GetManifestResourceStream("Framework.UI.Localization.Strings.xml"))
            {
                return XElement.Load(stream).Elements("string").ToDictionary(s => (string)s.Attribute("key"), s => s.Value);
            }
        }
    }
}
