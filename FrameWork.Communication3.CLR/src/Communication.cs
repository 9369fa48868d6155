using System.Collections.Generic;

namespace FrameWork.Communication3.CLR
{
    /// <summary>
    /// Settings shared by every sender and server of this process.
    /// </summary>
    public static class Utilities
    {
        internal static string LibraryIdentifier = string.Empty;

        /// <summary>
        /// Qualifies every address used after this call, so that two programs' servers at the
        /// same address stay apart.
        /// </summary>
        public static void SetLibraryIdentifier(string identifier)
        {
            LibraryIdentifier = identifier ?? string.Empty;
        }

        internal static string Qualify(string address)
        {
            return LibraryIdentifier + address;
        }
    }

    /// <summary>
    /// What a Server hands each message it receives to.
    /// </summary>
    public abstract class CommunicationsServerInterface
    {
        public abstract void ProcessXml(Xml p_msg);
    }

    /// <summary>
    /// Listens at an address from its creation on, and hands every message sent there to its interface.
    /// </summary>
    public class Server
    {
        private static readonly Dictionary<string, List<Server>> ms_servers = new Dictionary<string, List<Server>>();

        private readonly CommunicationsServerInterface m_interface;

        public Server(string address, CommunicationsServerInterface serverInterface)
        {
            m_interface = serverInterface;
            string key = Utilities.Qualify(address);
            lock (ms_servers)
            {
                if (!ms_servers.TryGetValue(key, out List<Server> list))
                {
                    ms_servers[key] = list = new List<Server>();
                }
                list.Add(this);
            }
        }

        internal static void Deliver(string address, Xml message)
        {
            Server[] targets;
            lock (ms_servers)
            {
                if (!ms_servers.TryGetValue(Utilities.Qualify(address), out List<Server> list)) return;
                targets = list.ToArray();
            }
            foreach (Server server in targets)
            {
                server.m_interface.ProcessXml(message);
            }
        }
    }

    /// <summary>
    /// A message of XML text.
    /// </summary>
    public class Xml
    {
        private readonly string m_data;

        public Xml(string data)
        {
            m_data = data;
        }

        public string GetDataString()
        {
            return m_data;
        }

        /// <summary>
        /// Hands the message to every server listening at the address, on the sender's thread.
        /// </summary>
        public void Send(string address)
        {
            Server.Deliver(address, this);
        }
    }
}
