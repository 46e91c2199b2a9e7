/*
 * Reports whether the operating system is 64-bit, as Environment.Is64BitOperatingSystem gives it.
 */
using System;

namespace InstallBrowser.SDK
{
    internal class ZTOS
    {
        public static bool Is64BitOperatingSystem()
        {
            return Environment.Is64BitOperatingSystem;
        }
    }
}
