using System.Windows.Controls;

namespace NorteNor.OBVIZA.Face.IA
{
    /// <summary>
    /// Interaction logic for AuthenticationView.xaml
    /// </summary>
    public partial class AuthenticationView : UserControl
    {
        /// <summary>
        /// Layout is defined in the XAML.
        /// </summary>
        public AuthenticationView()
        {
            InitializeComponent();
        }
    }
}
