using System.Security.AccessControl;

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
                // All interactive users
                RegistryAccessRule regRule = new RegistryAccessRule("Everyone",
                    RegistryRights.FullControl, InheritanceFlags.ContainerInherit,
                    PropagationFlags.None, AccessControlType.Allow);
                m_RegistrySecurity.AddAccessRule(regRule);
            }

            return m_RegistrySecurity;
        }
    }

}
