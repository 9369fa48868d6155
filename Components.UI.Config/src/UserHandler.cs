using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Components.UI.Config
{
    /// <summary>
    /// The user's saved settings: named attributes kept per module in one file, so that the next
    /// start reads what the last one saved.
    /// </summary>
    public class UserHandler : IDisposable
    {
        private const string FileName = "UserSettings.xml";

        private static UserHandler ms_instance;

        private readonly Dictionary<string, Dictionary<string, string>> m_modules = new Dictionary<string, Dictionary<string, string>>();
        private string m_file;

        public static UserHandler GetUserHandler()
        {
            lock (typeof(UserHandler))
            {
                return ms_instance ?? (ms_instance = new UserHandler());
            }
        }

        /// <summary>
        /// Keeps the settings in the folder given, and reads what it already holds.
        /// </summary>
        public void InitUserHandler(string folder)
        {
            lock (m_modules)
            {
                m_file = Path.Combine(folder, FileName);
                m_modules.Clear();
                if (!File.Exists(m_file)) return;

                foreach (XElement module in XElement.Load(m_file).Elements("module"))
                {
                    var attributes = Module((string)module.Attribute("name"));
                    foreach (XElement attribute in module.Elements("attribute"))
                    {
                        attributes[(string)attribute.Attribute("name")] = (string)attribute.Attribute("value");
                    }
                }
            }
        }

        /// <summary>
        /// The attribute's value in that module, or null when it is unset.
        /// </summary>
        public string GetAttribute(string name, string module)
        {
            lock (m_modules)
            {
                return m_modules.TryGetValue(module, out var attributes) && attributes.TryGetValue(name, out string value) ? value : null;
            }
        }

        public void SetAttribute(string name, string value, string module, bool saveNow)
        {
            lock (m_modules)
            {
                if (value == null) Module(module).Remove(name);
                else Module(module)[name] = value;
            }
            if (saveNow) Save();
        }

        public void TriggerSaveForExit()
        {
            Save();
        }

        /// <summary>
        /// Saves what is set and lets the next GetUserHandler start afresh.
        /// </summary>
        public void Dispose()
        {
            Save();
            lock (typeof(UserHandler))
            {
                if (ms_instance == this) ms_instance = null;
            }
        }

        private Dictionary<string, string> Module(string module)
        {
            if (!m_modules.TryGetValue(module, out var attributes))
            {
                m_modules[module] = attributes = new Dictionary<string, string>();
            }
            return attributes;
        }

        private void Save()
        {
            lock (m_modules)
            {
                if (m_file == null) return;
                var root = new XElement("UserSettings",
                    m_modules.Select(module => new XElement("module", new XAttribute("name", module.Key),
                        module.Value.Select(a => new XElement("attribute", new XAttribute("name", a.Key), new XAttribute("value", a.Value))))));
                Directory.CreateDirectory(Path.GetDirectoryName(m_file));
                root.Save(m_file);
            }
        }
    }

    /// <summary>
    /// The settings of this session alone, dropped at its end.
    /// </summary>
    public class SessionHandler : IDisposable
    {
        private static SessionHandler ms_instance;

        public static SessionHandler GetSessionHandler()
        {
            lock (typeof(SessionHandler))
            {
                return ms_instance ?? (ms_instance = new SessionHandler());
            }
        }

        public void Dispose()
        {
            lock (typeof(SessionHandler))
            {
                if (ms_instance == this) ms_instance = null;
            }
        }
    }
}
