using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Xml.Serialization;
using InstallBrowser.Model;
using InstallBrowser.SDK;

namespace InstallBrowser
{
    /// <summary>
    /// Lists the groups of the setup list that sits beside the launcher under its own name, e.g.
    /// "C:\Setup\InstallBrowser.exe" reads "C:\Setup\InstallBrowser.xml".
    /// </summary>
    public partial class MainWindow : Window
    {
        public static string _applicationTitle = ZTProcess.AppName;

        public List<Group> Groups { get; set; }

        public MainWindow()
        {
            Groups = LoadGroups(ZTProcess.AppPath + ZTProcess.AppName + ".xml");

            // These properties raise no change notifications, so they must all be set before the
            // DataContext and bindings are created.
            DataContext = this;
            InitializeComponent();
        }

        /// <summary>
        /// A list that can't be read is reported, and the window opens with no groups.
        /// </summary>
        private static List<Group> LoadGroups(string filePath)
        {
            try
            {
                using (FileStream stream = File.OpenRead(filePath))
                {
                    List<Group> groups = (List<Group>)new XmlSerializer(typeof(List<Group>)).Deserialize(stream);
                    foreach (Group group in groups)
                        SetRefGroups(group.Items, groups);
                    return groups;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + " - " + filePath, _applicationTitle);
                return new List<Group>();
            }
        }

        /// <summary>
        /// Every item, sub-items included, looks up its dependency installers in the whole list.
        /// </summary>
        private static void SetRefGroups(List<Item> items, List<Group> groups)
        {
            if (items == null)
                return;

            foreach (Item item in items)
            {
                item.RefGroups = groups;
                SetRefGroups(item.SubItems, groups);
            }
        }
    }
}
