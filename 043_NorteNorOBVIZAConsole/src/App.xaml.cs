/*
 * WPF application object whose startup runs the base handling, which raises the Startup event,
 * only while no main window is set yet.
 */
namespace NorteNor.OBVIZA.Console
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        public App()
        {
            InitializeComponent();
        }

        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            if (MainWindow == null)
            {
                base.OnStartup(e);
            }
        }
    }
}
