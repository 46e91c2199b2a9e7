/*
 * Shows a modal notice that a required component is missing. One constructor gives only a message
 * and a Close button. The other binds an install command that runs the dependency's Item, waits
 * for it to finish and then reports true as the dialog result. Both constructors set DataContext
 * to the window before InitializeComponent, so the XAML bindings read properties that are already
 * assigned.
 */
using System.Windows;
using System.Windows.Input;
using InstallBrowser.Model;
using InstallBrowser.SDK;

namespace InstallBrowser
{
    /// <summary>
    /// DependWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class DependWindow : Window
    {
        public Item Item { get; set; }
        public string Message { get; set; }
        public HorizontalAlignment AlignButton { get; set; }
        public Visibility VisibleInstall { get; set; }
        public string ContentCancel { get; set; }
        public ZTRelayCommand InstallCommand { get; set; }
        
        public DependWindow(string message)
        {
            Message = "This application requires " + message + ".";
            AlignButton = HorizontalAlignment.Center;
            VisibleInstall = Visibility.Collapsed;
            ContentCancel = "Close";

            // The properties raise no change notifications, so each one is assigned before the
            // bindings are created.
            DataContext = this;
            InitializeComponent();
        }

        public DependWindow(Item item)
        {
            Item = item;
            Message = "This application requires " + Item.Title + ".";
            AlignButton = HorizontalAlignment.Right;
            VisibleInstall = Visibility.Visible;
            ContentCancel = "Cancel";

            //Create the command
            InstallCommand = new ZTRelayCommand(param => this.OnInstall(),    //execute
                                                param => this.CanInstall);    //class level, can execute
            DataContext = this;
            InitializeComponent();
        }
        private void OnDragMove(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        /// <summary>
        /// Execute(true) blocks until the installer process exits, so true is reported only after
        /// the dependency's installer has run.
        /// </summary>
        private void OnInstall()
        {
            if (Item != null)
            {
                Item.Execute(true);

                DialogResult = true;
                Close();
            }
        }
        private bool CanInstall
        {
            get
            {
                return Item != null;
            }
        }
    }
}
