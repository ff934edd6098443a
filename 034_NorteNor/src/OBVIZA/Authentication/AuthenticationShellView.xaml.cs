using System.Windows.Controls;

namespace NorteNor.OBVIZA.Authentication
{
    public partial class AuthenticationShellView : UserControl
    {
        public AuthenticationShellView()
        {
            InitializeComponent();
        }
    }
}
