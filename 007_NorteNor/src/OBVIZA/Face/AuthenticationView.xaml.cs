/*
 * Code-behind for the face authentication view; it only loads the XAML-defined layout.
 */
using System.Windows.Controls;

namespace NorteNor.OBVIZA.Face
{
    public partial class AuthenticationView : UserControl
    {
        public AuthenticationView()
        {
            InitializeComponent();
        }
    }
}
