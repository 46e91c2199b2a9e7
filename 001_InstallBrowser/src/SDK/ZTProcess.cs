/*
 * Derives the running program's full path, bare name and folder from the current process's main
 * module. AppPath ends with a backslash, so callers can append relative file names to it directly.
 */
using System.Diagnostics;
using System.IO;

namespace InstallBrowser.SDK
{
    public class ZTProcess
    {
        public static string AppPathName
        {
            get
            {
                return Process.GetCurrentProcess().MainModule.FileName;
            }
        }
        public static string AppName
        {
            get
            {
                return Path.GetFileNameWithoutExtension(AppPathName);
            }
        }
        public static string AppPath
        {
            get
            {
                return Path.GetDirectoryName(AppPathName) + "\\";
            }
        }
    }
}
