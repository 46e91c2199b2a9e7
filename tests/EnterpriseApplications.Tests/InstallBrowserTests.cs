/*
 * Writes a Visual C++ 2015 x64 runtime entry into a throwaway registry, with Installed set to 1,
 * then checks that ZTVCRedistributable.IsInstalled accepts build 24215 and rejects build 24210.
 */
using System;
using System.IO;
using InstallBrowser.SDK;
using Microsoft.Win32;
using Xunit;

namespace EnterpriseApplications.Tests
{
    public class InstallBrowserTests
    {
        [Fact]
        public void VC2015DependencyIsInstalledOnlyWithItsBuild()
        {
            // Mono keeps the machine registry in files under MONO_REGISTRY_PATH.
            string registryPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // A fresh GUID-named directory per run means no keys are left over from earlier runs.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registryPath);
            // On a 64-bit OS the key goes under Wow6432Node, the 32-bit registry view.
            string keyPath = (ZTOS.Is64BitOperatingSystem() ? "SOFTWARE\\Wow6432Node" : "SOFTWARE") + "\\Microsoft\\VisualStudio\\14.0\\VC\\Runtimes\\x64";
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyPath))
                {
                    key.SetValue("Installed", 1);
                    key.SetValue("Bld", 24215);
                    Assert.True(ZTVCRedistributable.IsInstalled((VCRedistVersion)DependType.VC2015x64));

                    // Only Bld changes here, so the build number alone turns the result to false.
                    key.SetValue("Bld", 24210);
                    Assert.False(ZTVCRedistributable.IsInstalled((VCRedistVersion)DependType.VC2015x64));
                }
            }
            finally
            {
                // Runs even when an assertion fails, so the temporary registry files are always
                // removed.
                Directory.Delete(registryPath, true);
            }
        }
    }
}
