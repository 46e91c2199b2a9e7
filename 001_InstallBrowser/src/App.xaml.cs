using System.Windows;

namespace InstallBrowser
{
    public partial class App : Application
    {
    }
}
