/*
 * Binds the C library's nanosleep through P/Invoke; TimeSpec's two pointer-sized fields follow the
 * native seconds-and-nanoseconds layout on both 32- and 64-bit processes.
 */
using System;
using System.Runtime.InteropServices;

namespace Lorralor.Assemble.ZENVOTRO3V32
{
    /// <summary>
    /// Aufrufe der Linux-C-Bibliothek
    /// </summary>
    internal static class LinuxNative
    {
        [DllImport("libc.so.6", EntryPoint = "nanosleep")]
        public static extern int NanoSleep(ref TimeSpec requested, ref TimeSpec remaining);

        public static int SleepFactor = 4;

        public struct TimeSpec
        {
            public IntPtr Seconds;
            public IntPtr Nanoseconds;
        }
    }
}
