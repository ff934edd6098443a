using System.Windows.Controls;

namespace NorteNor.OBVIZA.Cards
{
    public partial class AuthenticationContactlessView : UserControl
    {
        public AuthenticationContactlessView()
        {
            InitializeComponent();
        }
    }
}
