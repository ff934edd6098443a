using System.Windows;
using System.Windows.Controls;

namespace Intel.Authenticate.PtdPin
{
    /// <summary>
    /// Interaction logic for AuthView.xaml
    /// </summary>
    public partial class AuthView : UserControl
    {
        public AuthView()
        {
            // Creates the named elements from the XAML that Caliburn.Micro binds by convention.
            InitializeComponent();
        }
    }
}
