// Stand-in for the network video library that finds the video sources other machines offer on
// the network. No such network is reached here: a finder is made, and it finds no sources.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace ZennoNia
{
    public static class NDIlib
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct find_create_t
        {
            public IntPtr p_groups;
            [MarshalAs(UnmanagedType.U1)]
            public bool show_local_sources;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct source_t
        {
            public IntPtr p_ndi_name;
        }

        private static int ms_finders;

        /// <summary>
        /// Makes a finder and gives its handle.
        /// </summary>
        public static IntPtr find_create_v2(ref find_create_t settings)
        {
            return new IntPtr(Interlocked.Increment(ref ms_finders));
        }

        /// <summary>
        /// The sources the finder has found: none on this machine.
        /// </summary>
        public static IntPtr find_get_current_sources(IntPtr finder, ref uint count)
        {
            count = 0;
            return IntPtr.Zero;
        }
    }
}
