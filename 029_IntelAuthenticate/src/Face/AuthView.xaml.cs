using System.Windows;
using System.Windows.Controls;

namespace Intel.Authenticate.Face
{
    /// <summary>
    /// Interaction logic for AuthView.xaml
    /// </summary>
    public partial class AuthView : UserControl
    {
        /// <summary>
        /// View for AuthViewModel; the named controls bind by Caliburn.Micro convention.
        /// </summary>
        public AuthView()
        {
            this.InitializeComponent();
        }
    }
}
