/*
 * Reports whether a given .NET Framework version is present by reading the local machine's
 * registry. Versions up to Net40 are found by walking the subkeys of the NDP setup key and mapping
 * each installed Version string to an enum value. Later versions come from the Release number
 * under v4\Full, mapped by thresholds. IsInstalled chooses the route by comparing the requested
 * value with Net40, and succeeds when a detected value is equal or higher.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Win32;

namespace InstallBrowser.SDK
{
    internal class ZTNetFramework
    {
        #region 버전 확인

        public static bool IsInstalled(NetFrameworkVersion version)
        {
            if (version <= NetFrameworkVersion.Net40)
            {
                // Duplicates in the list do no harm, because only a count above zero is tested.
                // For example, a request for Net35 succeeds if Net40 was found.
                return GetVersion40().FindAll(param => param >= version).Count > 0;
            }
            else
            {
                // Net40 itself always takes the first branch, so GetVersion45 is asked only for
                // values above it and can return only Net45 or later, or None.
                return GetVersion45() >= version;
            }
        }

        /// <summary>
        /// .NET Framework 4.0 이하 버전
        /// </summary>
        /// <returns></returns>
        public static List<NetFrameworkVersion> GetVersion40()
        {
            List<NetFrameworkVersion> list = new List<NetFrameworkVersion>();

            const string c_installPath = "SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\";
            // An empty machine name makes OpenRemoteBaseKey open the local computer's registry.
            using (RegistryKey baseKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, ""))
            using (RegistryKey regKey = baseKey.OpenSubKey(c_installPath))
            {
                foreach (string subKeyName in regKey.GetSubKeyNames())
                {
                    // Only subkeys whose names begin with v are read; all others are skipped.
                    if (subKeyName.StartsWith("v"))
                    {
                        using (RegistryKey upKey = regKey.OpenSubKey(subKeyName))
                        {
                            string version = (string)upKey.GetValue("Version", "");
                            string sp = upKey.GetValue("SP", "").ToString();
                            string install = upKey.GetValue("Install", "").ToString();
                            // A key without an Install value is only traced. A key with an SP
                            // value and Install equal to 1 is mapped and added, so at this level
                            // an installed version without SP is not counted.
                            if (install == "")
                                Trace.WriteLine(subKeyName + "  " + version);
                            else if (sp != "" && install == "1")
                            {
                                var netVersion = GetVersion40Name(version);
                                if (netVersion != NetFrameworkVersion.None)
                                    list.Add(netVersion);
                                Trace.WriteLine(subKeyName + "  " + version + "  SP" + sp);
                            }
                            // An empty Version sends the search one level down, into each child
                            // key. There, Install equal to 1 is enough, with or without SP.
                            if (version == "")
                            {
                                /*
                                 * version value가 없는 경우 다른 위치의 registry에 있다.
                                 * L.the registry
                                 *     HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4.0\Full\InstallPath = C:\Windows\Microsoft.NET\Framework64\v4.0.30319\
                                 *     HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4.0\Full\Version = <none>
                                 *  L.the registry
                                 *     HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\Release = 460798
                                 */
                                foreach (string upSubKeyName in upKey.GetSubKeyNames())
                                {
                                    using (RegistryKey upSubKey = upKey.OpenSubKey(upSubKeyName))
                                    {
                                        version = (string)upSubKey.GetValue("Version", "");
                                        // When the child key has no Version, sp keeps the parent's
                                        // value, so the SP test below can pass on the parent's
                                        // value.
                                        if (version != "")
                                            sp = upSubKey.GetValue("SP", "").ToString();
                                        install = upSubKey.GetValue("Install", "").ToString();
                                        if (install == "")
                                            Trace.WriteLine(subKeyName + "  " + version);
                                        else if (sp != "" && install == "1")
                                        {
                                            var netVersion = GetVersion40Name(version);
                                            if (netVersion != NetFrameworkVersion.None)
                                                list.Add(netVersion);
                                            Trace.WriteLine("  " + upSubKeyName + "  " + version + "  SP" + sp);
                                        }
                                        else if (install == "1")
                                        {
                                            var netVersion = GetVersion40Name(version);
                                            if (netVersion != NetFrameworkVersion.None)
                                                list.Add(netVersion);
                                            Trace.WriteLine("  " + upSubKeyName + "  " + version);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// .NET Framework 4.5 버전
        /// </summary>
        /// <returns></returns>
        public static NetFrameworkVersion GetVersion45()
        {
            const string c_installPath = "SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\";
            using (RegistryKey baseKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, ""))
            using (RegistryKey regKey = baseKey.OpenSubKey(c_installPath))
            {
                if (regKey == null)
                    return NetFrameworkVersion.None;
                // Convert.ToInt32 turns a missing Release value into 0, which is below every
                // threshold and ends in None.
                int netRelease = Convert.ToInt32(regKey.GetValue("Release"));

                /*
                 * https://msdn.microsoft.com/en-us/library/hh925568(v=vs.110).aspx
                 */

                if (netRelease >= 460798)
                {
                    return NetFrameworkVersion.Net47;
                }
                else if (netRelease >= 394802)
                {
                    return NetFrameworkVersion.Net462;
                }
                else if (netRelease >= 394254)
                {
                    return NetFrameworkVersion.Net461;
                }
                else if (netRelease >= 393295)
                {
                    return NetFrameworkVersion.Net46;
                }
                else if (netRelease >= 379893)
                {
                    return NetFrameworkVersion.Net452;
                }
                else if (netRelease >= 378675)
                {
                    return NetFrameworkVersion.Net451;
                }
                else if (netRelease >= 378389)
                {
                    return NetFrameworkVersion.Net45;
                }
            }
            // Also reached when Release is below 378389.
            return NetFrameworkVersion.None;
        }

        /// <summary>
        /// Maps a dotted version string to an enum value using only its first two parts. For
        /// example, 3.5.30729 gives Net35 and 4.0.30319 gives Net40, while any 4.x at or above 4.5
        /// gives None, since those versions are detected through Release instead. A string with no
        /// dot, including an empty one, gives None.
        /// </summary>
        private static NetFrameworkVersion GetVersion40Name(string name)
        {
            string[] names = name.Split('.');
            if (names.Length < 2)
                return NetFrameworkVersion.None;
            // A part that is not a number makes Convert.ToInt32 throw, and nothing in this class
            // catches it.
            int major = Convert.ToInt32(names[0]);
            int minor = Convert.ToInt32(names[1]);
            /*
             * https://msdn.microsoft.com/ko-kr/library/bb822049%28v=vs.110%29.aspx
             */

            if (major < 1)
                return NetFrameworkVersion.None;
            else if (major < 2)
            {
                if (minor >= 1)
                    return NetFrameworkVersion.Net11;
                else
                    return NetFrameworkVersion.Net10;
            }
            else if (major < 3)
                return NetFrameworkVersion.Net20;
            else if (major < 4)
            {
                if (minor >= 5)
                    return NetFrameworkVersion.Net35;
                else
                    return NetFrameworkVersion.Net30;
            }
            else if (major < 5)
            {
                if (minor >= 5)
                    return NetFrameworkVersion.None;
                else
                    return NetFrameworkVersion.Net40;
            }
            return NetFrameworkVersion.None;
        }

        #endregion
    }
}
