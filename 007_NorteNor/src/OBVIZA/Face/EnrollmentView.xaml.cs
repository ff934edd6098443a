/*
 * Code-behind that re-checks the face enrollment state whenever its host window is activated. It
 * hooks the window's Activated event while the view is loaded and calls the view model's
 * UpdateState.
 */
using System.Windows;
using System.Windows.Controls;

namespace NorteNor.OBVIZA.Face
{
    public partial class EnrollmentView : UserControl
    {
        private Window window;

        public EnrollmentView()
        {
            InitializeComponent();
        }

        private void EnrollmentView_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The window is looked up once. If the view is not in a window yet, the lookup is
            // retried on the next Loaded.
            if (window == null)
            {
                window = Window.GetWindow(this);
            }

            if (window != null)
            {
                window.Activated += Window_Activated;
            }
        }

        private void EnrollmentView_OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (window != null)
            {
                window.Activated -= Window_Activated;
            }
        }

        private void Window_Activated(object sender, System.EventArgs e)
        {
            if (DataContext is EnrollmentViewModel viewModel)
            {
                viewModel.UpdateState();
            }
        }
    }
}
