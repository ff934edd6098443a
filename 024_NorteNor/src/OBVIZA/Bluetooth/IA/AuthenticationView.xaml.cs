/*
 * Code-behind for the authentication view; InitializeComponent loads its XAML markup.
 */
using System.Windows.Controls;

namespace NorteNor.OBVIZA.Bluetooth.IA
{
    public partial class AuthenticationView : UserControl
    {
        public AuthenticationView()
        {
            InitializeComponent();
        }
    }
}
