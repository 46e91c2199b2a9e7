/*
 * Checks whether a Visual C++ runtime is installed. The 2005 and 2008 values are looked up by MSI
 * product code through MsiQueryProductState in msi.dll. The 2010 and later values go to a registry
 * check that reads Installed and Bld under the VisualStudio key for each version and architecture
 * it knows, and returns false for any other.
 */
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;

namespace InstallBrowser.SDK
{
    internal class ZTVCRedistributable
    {
        /// <summary>
        /// Mirrors the msi.dll install state codes. ADVERTISED and REMOVED share the value 1, so
        /// comparing against either gives the same result.
        /// </summary>
        protected enum INSTALLSTATE
        {
            INSTALLSTATE_NOTUSED = -7,       // component disabled
            INSTALLSTATE_BADCONFIG = -6,       // configuration data corrupt
            INSTALLSTATE_INCOMPLETE = -5,       // installation suspended or in progress
            INSTALLSTATE_SOURCEABSENT = -4,       // run from source, source is unavailable
            INSTALLSTATE_MOREDATA = -3,       // Return buffer overflow
            INSTALLSTATE_INVALIDARG = -2,       // Invalid function argument
            INSTALLSTATE_UNKNOWN = -1,       // Unrecognized product or feature
            INSTALLSTATE_BROKEN = 0,      // broken
            INSTALLSTATE_ADVERTISED = 1,      // advertised feature
            INSTALLSTATE_REMOVED = 1,      // component being removed (action state, not settable)
            INSTALLSTATE_ABSENT = 2,      // uninstalled (or action state absent but clients remain)
            INSTALLSTATE_LOCAL = 3,      // installed on local drive
            INSTALLSTATE_SOURCE = 4,      // run from source, CD or net
            INSTALLSTATE_DEFAULT = 5      // use default, local or source
        }

        /// <summary>
        /// Takes a product code string and returns one of the install states above.
        /// </summary>
        [DllImport("msi.dll")]
        private static extern INSTALLSTATE MsiQueryProductState(string product);

        public static bool IsInstalled(VCRedistVersion version)
        {
            // Values this switch does not list fall through to false.
            switch (version)
            {
                case VCRedistVersion.VC2005SP1ATLx86:
                    return IsProductInstalled("{837B34E3-7C30-493C-8F6A-2B0F04E2912C}");
                case VCRedistVersion.VC2005SP1ATLx64:
                    return IsProductInstalled("{6CE5BAE9-D3CA-4B99-891A-1DC6C118A5FC}");
                case VCRedistVersion.VC2008SP1MFCx86:
                    return IsProductInstalled("{9BE518E6-ECC6-35A9-88E4-87755C07200F}");
                case VCRedistVersion.VC2008SP1MFCx64:
                    return IsProductInstalled("{5FCE6D76-F5DC-37AB-B2B8-22AB8CEDB1D4}");
                case VCRedistVersion.VC2010SP1x86:
                case VCRedistVersion.VC2010SP1x64:
                case VCRedistVersion.VC2012SP4x86:
                case VCRedistVersion.VC2012SP4x64:
                case VCRedistVersion.VC2013x86:
                case VCRedistVersion.VC2013x64:
                case VCRedistVersion.VC2015x86:
                case VCRedistVersion.VC2015x64:
                    return IsRuntimeInstalled(version);
            }
            return false;
        }

        private static bool IsProductInstalled(string productCode)
        {
            INSTALLSTATE state = MsiQueryProductState(productCode);
            // Only installed-locally (3) and default (5) count as installed. Advertised, absent,
            // source and every negative error state give false.
            return (state == INSTALLSTATE.INSTALLSTATE_LOCAL || state == INSTALLSTATE.INSTALLSTATE_DEFAULT);
        }

        private static bool IsRuntimeInstalled(VCRedistVersion version)
        {
            // On a 64-bit OS the Wow6432Node path is read for every architecture below, x64
            // included.
            string registryPath = ZTOS.Is64BitOperatingSystem() ? "SOFTWARE\\Wow6432Node\\Microsoft\\VisualStudio\\" : "SOFTWARE\\Microsoft\\VisualStudio\\";
            // build holds the exact Bld value each version requires; the default case returns
            // false for versions with no entry.
            long build = 0;

            switch (version)
            {
                case VCRedistVersion.VC2010SP1x86:
                    registryPath += "10.0\\VC\\VCRedist\\x86";
                    build = 40219;
                    break;
                case VCRedistVersion.VC2010SP1x64:
                    registryPath += "10.0\\VC\\VCRedist\\x64";
                    build = 40219;
                    break;
                case VCRedistVersion.VC2012SP4x86:
                    registryPath += "11.0\\VC\\Runtimes\\x86";
                    build = 61030;
                    break;
                case VCRedistVersion.VC2012SP4x64:
                    registryPath += "11.0\\VC\\Runtimes\\x64";
                    build = 61030;
                    break;
                case VCRedistVersion.VC2013x86:
                    registryPath += "12.0\\VC\\Runtimes\\x86";
                    build = 21005;
                    break;
                case VCRedistVersion.VC2013x64:
                    registryPath += "12.0\\VC\\Runtimes\\x64";
                    build = 21005;
                    break;
                case VCRedistVersion.VC2015SP3x86:
                    registryPath += "14.0\\VC\\Runtimes\\x86";
                    build = 24215;
                    break;
                case VCRedistVersion.VC2015SP3x64:
                    registryPath += "14.0\\VC\\Runtimes\\x64";
                    build = 24215;
                    break;
                // 2017 shares the 14.0 key with 2015 and differs only in the required Bld, so the
                // two are told apart by build number.
                case VCRedistVersion.VC2017x86:
                    registryPath += "14.0\\VC\\Runtimes\\x86";
                    build = 25008;
                    break;
                case VCRedistVersion.VC2017x64:
                    registryPath += "14.0\\VC\\Runtimes\\x64";
                    build = 25008;
                    break;
                default:
                    return false;
            }

            try
            {
                // A missing key makes OpenSubKey return null, which falls through to false.
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(registryPath))
                {
                    if (regKey != null)
                    {
                        object installed = regKey.GetValue("Installed");
                        // Both values must be DWORDs, because the casts to int throw for any other
                        // type and the catch turns that into false. Bld must equal build exactly;
                        // for example, 2013 x64 needs Bld 21005.
                        if (installed != null && (int)installed == 1)
                        {
                            object bld = regKey.GetValue("Bld");
                            if (bld != null && (int)bld == build)
                                return true;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Errors are traced rather than shown, and the method then reports the runtime as
                // not installed.
                System.Diagnostics.Trace.WriteLine(ex);
            }

            return false;
        }
    }
}
