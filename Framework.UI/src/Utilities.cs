using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;

namespace Framework.UI
{
    public static class NetUtilities
    {
        /// <summary>
        /// Runs the action on the UI thread: now when called there, else queued to it.
        /// </summary>
        public static void BeginInvokeIfNecessary(Action action)
        {
            var dispatcher = Application.Current.Dispatcher;
            if (dispatcher.CheckAccess()) action();
            else dispatcher.BeginInvoke(action);
        }
    }

    public static class FixedConvert
    {
        public static double ToDouble(int value)
        {
            return value;
        }
    }

    public static class Utf8
    {
        /// <summary>
        /// The null-terminated UTF-8 string at the pointer; null for a null pointer.
        /// </summary>
        public static string Utf8ToString(IntPtr text)
        {
            if (text == IntPtr.Zero) return null;
            int length = 0;
            while (Marshal.ReadByte(text, length) != 0) length++;
            byte[] bytes = new byte[length];
            Marshal.Copy(text, bytes, 0, length);
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
