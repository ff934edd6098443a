/*
 * Code-behind for the authentication view; its constructor only loads the XAML through
 * InitializeComponent.
 */
using System.Windows.Controls;


namespace NorteNor.OBVIZA.Pin.IA
{
    public partial class AuthenticationView
    {
        public AuthenticationView()
        {
            InitializeComponent();
        }
    }
}
