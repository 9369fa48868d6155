// Stand-in for the licence and registration service. The real service and its licence server
// cannot be had here, so this registration is never registered, not in developer mode and has
// no time left, and nothing here makes it otherwise. The licence server always refuses.
using System;
using System.Security.Cryptography;
using System.Text;
using FrameWork.Versions.Base.CLR;

namespace Framework.UI.Admin
{
    public static class Registration
    {
        private static RegistrationObject ms_registration;

        public static void InitRegistrationObject(ProductCategory category)
        {
            ms_registration = new RegistrationObject(category);
        }

        public static RegistrationObject GetRegistrationObject()
        {
            return ms_registration ?? (ms_registration = new RegistrationObject(ProductCategory.VirtualSetEditor));
        }
    }

    /// <summary>
    /// This machine's registration of a product: unregistered.
    /// </summary>
    public class RegistrationObject
    {
        private readonly ProductCategory m_category;
        private int m_hoursLeft;

        public RegistrationObject(ProductCategory category)
        {
            m_category = category;
        }

        public bool IsRegistered()
        {
            return false;
        }

        public bool IsDeveloperMode()
        {
            return false;
        }

        public bool IsTimeLimitedSystem()
        {
            return false;
        }

        public ProductType ProductType()
        {
            return FrameWork.Versions.Base.CLR.ProductType.VirtualSetEditor;
        }

        /// <summary>The serial number registered: none.</summary>
        public string SerialNumber()
        {
            return string.Empty;
        }

        /// <summary>The registration code the service issued: none.</summary>
        public string RegistrationCode()
        {
            return string.Empty;
        }

        /// <summary>
        /// An id of this machine and product, the same at every start.
        /// </summary>
        public string HardwareId()
        {
            using (var sha = SHA1.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + Environment.ProcessorCount + "|" + m_category));
                return BitConverter.ToString(hash, 0, 8).Replace("-", string.Empty);
            }
        }

        public void NukeRegistration()
        {
            m_hoursLeft = 0;
        }

        /// <summary>
        /// Sets the time left of a time-limited registration; it registers nothing.
        /// </summary>
        public void SetRegistrationTimeout(int days)
        {
            m_hoursLeft = Math.Max(0, days) * 24;
        }

        public int TimeLimitedHoursLeft()
        {
            return m_hoursLeft;
        }
    }
}

namespace Framework.Helper
{
    public enum ZennoNiaLrsError
    {
        None = 0,
        SubscriptionCanceled,
        ServerConnectionStatus,
    }

    /// <summary>
    /// Stand-in for the licence server's subscription check: the server cannot be reached, so
    /// every check is refused with no days left.
    /// </summary>
    public static class ZennoNiaSubscriptionCheck
    {
        public static int GetDaysLeft(string serial, string hardwareId, ref ZennoNiaLrsError error, ref string message)
        {
            error = ZennoNiaLrsError.ServerConnectionStatus;
            message = "The licence server could not be reached; the serial number was not accepted.";
            return 0;
        }
    }
}
