using System.Security.AccessControl;
using System.Security.Principal;

namespace VSE
{
    public class ZennoNiaRegistrySecurity
    {
        private static RegistrySecurity m_RegistrySecurity = null;

        public static RegistrySecurity GetZennoNiaRegistrySecurity()
        {
            if (m_RegistrySecurity == null)
            {
                m_RegistrySecurity = new RegistrySecurity();
                // All interactive users may read and write values and subkeys, but not delete
                // the key, change its permissions or take ownership. The group is named by its
                // SID, so it maps whatever the system's display language.
                RegistryAccessRule regRule = new RegistryAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                    RegistryRights.ReadKey | RegistryRights.WriteKey, InheritanceFlags.ContainerInherit,
                    PropagationFlags.None, AccessControlType.Allow);
                m_RegistrySecurity.AddAccessRule(regRule);
            }

            return m_RegistrySecurity;
        }
    }

}
