using System.Windows.Controls;

namespace NorteNor.OBVIZA.Pin
{
    /// <summary>
    /// Caliburn.Micro pairs this view with AuthenticationViewModel by naming convention.
    /// </summary>
    public partial class AuthenticationView : UserControl
    {
        public AuthenticationView()
        {
            InitializeComponent();
        }
    }
}
