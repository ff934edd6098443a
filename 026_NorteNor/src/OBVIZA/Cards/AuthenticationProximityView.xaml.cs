using System.Windows.Controls;

namespace NorteNor.OBVIZA.Cards
{
    public partial class AuthenticationProximityView : UserControl
    {
        public AuthenticationProximityView()
        {
            InitializeComponent();
        }
    }
}
