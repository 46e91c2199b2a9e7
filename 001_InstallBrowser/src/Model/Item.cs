/*
 * Models an XML-serializable catalog of groups and install items, and runs an item. Running an
 * item checks its required runtimes, launches an installer, an MSI through msiexec or an INF
 * setup, and then runs its sub-items. File paths are resolved against the running program's folder
 * from ZTProcess.AppPath. CheckDepend asks ZTVCRedistributable or ZTNetFramework whether each
 * dependency is present; if one is not, ShowDependWindow opens a DependWindow that may run a
 * matching item found in RefGroups. RefGroups and Command are excluded from XML, so RefGroups
 * stays null unless it is assigned in code.
 */
using InstallBrowser.SDK;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Xml.Serialization;

namespace InstallBrowser.Model
{
    /// <summary>
    /// 그룹
    /// </summary>
    public class Group
    {
        public string Header { get; set; }

        /// <summary>
        /// ShowDependWindow searches these items for one whose DependType matches a missing
        /// dependency; a group with a null list is skipped.
        /// </summary>
        public List<Item> Items { get; set; }
    }
    /// <summary>
    /// 그룹 항목
    /// </summary>
    public class Item
    {
        /// <summary>
        /// command
        /// </summary>
        [XmlIgnore()]
        public ZTRelayCommand Command { get; set; }
        /// <summary>
        /// 제목
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// 실행 파일 이름
        /// </summary>
        public string ExeFilePathName { get; set; }
        /// <summary>
        /// inf 파일 경로
        /// </summary>
        public string InfFilePath { get; set; }
        /// <summary>
        /// 실행 파일 매개변수
        /// </summary>
        public string Argument { get; set; }
        /// <summary>
        /// 실행 종류
        /// </summary>
        public ExecType ExecType { get; set; }
        public OSType OSType { get; set; }
        public List<OSVersion> OSVersions { get; set; }
        /// <summary>
        /// 의존 타입 (참조 보다 우선순위 발생)
        /// </summary>
        public DependType DependType { get; set; }
        /// <summary>
        /// 의존
        /// </summary>
        public List<DependType> Depends { get; set; }
        /// <summary>
        /// 하위 항목
        /// </summary>
        public List<Item> SubItems { get; set; }
        /// <summary>
        /// 참조 그룹
        /// </summary>
        [XmlIgnore()]
        public List<Group> RefGroups { get; set; }

        /// <summary>
        /// Command calls Execute with wait false, so a launch from the command returns as soon as
        /// the process starts unless the item has sub-items. Depends, SubItems and RefGroups start
        /// as null, which the methods below treat as nothing to check, run or search.
        /// </summary>
        public Item()
        {
            Command = new ZTRelayCommand(param => this.Execute());
            Title = "";
            ExeFilePathName = "";
            Argument = "";
            ExecType = ExecType.Installer;
            OSType = OSType.Common;
            OSVersions = null;
            DependType = DependType.None;
            Depends = null;
            SubItems = null;
            RefGroups = null;
        }

        /// <summary>
        /// 실행
        /// </summary>
        /// <param name="wait">완료 대기</param>
        public void Execute(bool wait = false)
        {
            // Declared outside the try so the catch can show which executable path failed. It
            // stays null for the MSI and rundll32 INF routes, so their error message ends right
            // after the dash.
            string exeFilePath = null;

            try
            {
                // ExecType chooses the launch route; any other value launches nothing but still
                // runs the sub-items.
                switch (ExecType)
                {
                    case ExecType.Installer:
                        // A failed dependency check skips the launch but still falls through to
                        // the sub-items at the end.
                        if (CheckDepend() == true)
                        {
                            using (Process process = new Process())
                            {
                                // ExeFilePathName is appended directly to AppPath, which already
                                // ends in a backslash, so it is a path relative to the program's
                                // folder, such as setup\x.exe.
                                exeFilePath = ZTProcess.AppPath + ExeFilePathName;

                                process.StartInfo.FileName = exeFilePath;
                                process.StartInfo.Arguments = Argument;
                                process.Start();

                                // Waiting when sub-items exist makes them start only after this
                                // installer exits.
                                if (wait == true || (SubItems != null && SubItems.Count > 0))
                                    process.WaitForExit();
                            }
                        }
                        break;
                    case ExecType.MSI:
                        // Argument is not used on this route. The package is first removed with /x
                        // /passive and then installed with /i /qb, and each run is waited on, so
                        // installation starts only after removal has finished.
                        if (CheckDepend() == true)
                        {                            
                            using (Process process = new Process())
                            {
                                string msiFilePath = ZTProcess.AppPath + ExeFilePathName;

                                process.StartInfo.FileName = "msiexec";
                                process.StartInfo.Arguments = string.Format("/x \"{0}\" /passive", msiFilePath);
                                process.Start();
                                process.WaitForExit();

                                // The same Process object is started again with new arguments.
                                // This route always waits, whatever the wait parameter says.
                                process.StartInfo.Arguments = string.Format("/i \"{0}\" /qb", msiFilePath);
                                process.Start();
                                process.WaitForExit();
                            }
                        }
                        break;
                    case ExecType.InstallInf:
                        // INF items get no dependency check. When no executable is named, the INF
                        // file is handed to rundll32 and setupapi's InstallHinfSection with the
                        // DefaultInstall section.
                        if (ExeFilePathName == null || ExeFilePathName.Length < 1)
                        {
                            using (Process process = new Process())
                            {
                                string infFilePath = ZTProcess.AppPath + InfFilePath;

                                process.StartInfo.FileName = "rundll32.exe";
                                process.StartInfo.Arguments = string.Format("setupapi.dll,InstallHinfSection DefaultInstall 128 {0}", infFilePath);

                                process.Start();
                                if (wait == true || (SubItems != null && SubItems.Count > 0))
                                    process.WaitForExit();
                            }
                        }
                        else
                        {

                            using (Process process = new Process())
                            {
                                exeFilePath = ZTProcess.AppPath + ExeFilePathName;
                                // A missing file shows a message and returns, which also skips the
                                // sub-items at the end of the method.
                                if (File.Exists(exeFilePath) == false)
                                {
                                    MessageBox.Show(exeFilePath + " is not exist.", MainWindow._applicationTitle);
                                    return;
                                }
                                process.StartInfo.FileName = exeFilePath;

                                // The INF file is checked too, since both runs below are given
                                // either its path or its folder.
                                string infFilePath = ZTProcess.AppPath + InfFilePath;
                                if (File.Exists(infFilePath) == false)
                                {
                                    MessageBox.Show(infFilePath + " is not exist", MainWindow._applicationTitle);
                                    return;
                                }
                                // The /u run is waited on until it exits, so the second run
                                // starts only after the uninstall is done.
                                process.StartInfo.Arguments = string.Format("/q /u \"{0}\"", infFilePath);

                                process.Start();
                                process.WaitForExit();                                

                                // The second run gets the INF file's folder rather than the file
                                // itself; for example, C:\App\drv\a.inf gives C:\App\drv.
                                string dir = Path.GetDirectoryName(infFilePath);
                                process.StartInfo.Arguments = string.Format("/sw /lm /PATH \"{0}\"", dir);
                                process.Start();

                                // As on the installer route, waiting here lets the sub-items start
                                // only after the second run exits.
                                if (wait == true || (SubItems != null && SubItems.Count > 0))
                                    process.WaitForExit();
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // An exception from a launch, such as Process.Start failing on a missing file, is
                // shown in a message box rather than thrown, and the sub-items still run.
                MessageBox.Show(ex.Message + " - " + exeFilePath, MainWindow._applicationTitle);
            }

            // Sub-items run in list order with wait false. Each one checks its own dependencies
            // and runs its own sub-items recursively.
            if (SubItems != null)
            {
                foreach (Item item in SubItems)
                    item.Execute();
            }
        }

        /// <summary>
        /// Returns true when Depends is null or empty, or when every listed dependency is installed
        /// or the user installs it from the dialog. The first dependency the user declines stops
        /// the loop with false, and later dependencies are left unchecked. Types outside the switch
        /// are ignored.
        /// </summary>
        private bool CheckDepend()
        {
            if (Depends == null)
                return true;

            foreach (DependType depend in Depends)
            {
                switch (depend)
                {
                    case DependType.VC2005x86:
                        // The cast keeps the numeric enum value, so each DependType used here must
                        // share its value with the matching VCRedistVersion member.
                        if (ZTVCRedistributable.IsInstalled((VCRedistVersion)depend) == false)
                        {
                            if (ShowDependWindow(depend, "VC++ 2005 SP1 Redistributable (x86)") == false)
                                return false;
                        }
                        break;
                    case DependType.VC2005x64:
                        if (ZTVCRedistributable.IsInstalled((VCRedistVersion)depend) == false)
                        {
                            if (ShowDependWindow(depend, "VC++ 2005 SP1 Redistributable (x64)") == false)
                                return false;
                        }
                        break;
                    case DependType.VC2008x86:
                        if (ZTVCRedistributable.IsInstalled((VCRedistVersion)depend) == false)
                        {
                            if (ShowDependWindow(depend, "VC++ 2008 SP1 Redistributable (x86)") == false)
                                return false;
                        }
                        break;
                    case DependType.VC2008x64:
                        if (ZTVCRedistributable.IsInstalled((VCRedistVersion)depend) == false)
                        {
                            if (ShowDependWindow(depend, "VC++ 2008 SP1 Redistributable (x64)") == false)
                                return false;
                        }
                        break;
                    case DependType.VC2010x86:
                        if (ZTVCRedistributable.IsInstalled((VCRedistVersion)depend) == false)
                        {
                            if (ShowDependWindow(depend, "VC++ 2010 SP1 Redistributable (x86)") == false)
                                return false;
                        }
                        break;
                    case DependType.VC2010x64:
                        if (ZTVCRedistributable.IsInstalled((VCRedistVersion)depend) == false)
                        {
                            if (ShowDependWindow(depend, "VC++ 2010 SP1 Redistributable (x64)") == false)
                                return false;
                        }
                        break;
                    case DependType.VC2012x86:
                        if (ZTVCRedistributable.IsInstalled((VCRedistVersion)depend) == false)
                        {
                            if (ShowDependWindow(depend, "VC++ 2012 SP4 Redistributable (x86)") == false)
                                return false;
                        }
                        break;
                    case DependType.VC2012x64:
                        if (ZTVCRedistributable.IsInstalled((VCRedistVersion)depend) == false)
                        {
                            if (ShowDependWindow(depend, "VC++ 2012 SP4 Redistributable (x64)") == false)
                                return false;
                        }
                        break;
                    case DependType.VC2013x86:
                        if (ZTVCRedistributable.IsInstalled((VCRedistVersion)depend) == false)
                        {
                            if (ShowDependWindow(depend, "VC++ 2013 Redistributable (x86)") == false)
                                return false;
                        }
                        break;
                    case DependType.VC2013x64:
                        if (ZTVCRedistributable.IsInstalled((VCRedistVersion)depend) == false)
                        {
                            if (ShowDependWindow(depend, "VC++ 2013 Redistributable (x64)") == false)
                                return false;
                        }
                        break;
                    case DependType.VC2015x86:
                        if (ZTVCRedistributable.IsInstalled((VCRedistVersion)depend) == false)
                        {
                            if (ShowDependWindow(depend, "VC++ 2015 Redistributable (x86)") == false)
                                return false;
                        }
                        break;
                    case DependType.VC2015x64:
                        if (ZTVCRedistributable.IsInstalled((VCRedistVersion)depend) == false)
                        {
                            if (ShowDependWindow(depend, "VC++ 2015 Redistributable (x64)") == false)
                                return false;
                        }
                        break;
                    case DependType.Net40:
                        // This uses the same numeric cast, into NetFrameworkVersion.
                        // ZTNetFramework.IsInstalled also accepts a higher detected value than the
                        // one requested.
                        if (ZTNetFramework.IsInstalled((NetFrameworkVersion)depend) == false)
                        {
                            if (ShowDependWindow(depend, ".NET Framework 4.0") == false)
                                return false;
                        }
                        break;
                    case DependType.Net45:
                        if (ZTNetFramework.IsInstalled((NetFrameworkVersion)depend) == false)
                        {
                            if (ShowDependWindow(depend, ".NET Framework 4.5") == false)
                                return false;
                        }
                        break;
                    case DependType.Net451:
                        if (ZTNetFramework.IsInstalled((NetFrameworkVersion)depend) == false)
                        {
                            if (ShowDependWindow(depend, ".NET Framework 4.5.1") == false)
                                return false;
                        }
                        break;
                    case DependType.Net452:
                        if (ZTNetFramework.IsInstalled((NetFrameworkVersion)depend) == false)
                        {
                            if (ShowDependWindow(depend, ".NET Framework 4.5.2") == false)
                                return false;
                        }
                        break;
                    case DependType.Net46:
                        if (ZTNetFramework.IsInstalled((NetFrameworkVersion)depend) == false)
                        {
                            if (ShowDependWindow(depend, ".NET Framework 4.6") == false)
                                return false;
                        }
                        break;
                    default:
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Searches RefGroups for the first item whose DependType equals the missing dependency.
        /// With a match, the dialog offers Install, which runs that item and returns true. Without
        /// a match, the dialog only shows the title, and its Close button returns false, so
        /// CheckDepend fails.
        /// </summary>
        private bool ShowDependWindow(DependType depend, string title)
        {
            Item item = null;
            if (RefGroups != null)
            {
                foreach (Group group in RefGroups)
                {
                    if (group.Items != null)
                    {
                        // List.Find returns the first matching item or null, so a later group is
                        // searched only when this one has no match.
                        item = group.Items.Find(param => param.DependType == depend);
                        if (item != null)
                            break;
                    }
                }
            }

            DependWindow dialog = null;
            if (item != null)
                dialog = new DependWindow(item) { Owner = Application.Current.MainWindow };
            else
                dialog = new DependWindow(title) { Owner = Application.Current.MainWindow };
            return (bool)dialog.ShowDialog();
        }
    }
}
