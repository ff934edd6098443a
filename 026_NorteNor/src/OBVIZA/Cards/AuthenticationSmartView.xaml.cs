using System.Windows.Controls;

namespace NorteNor.OBVIZA.Cards
{
    public partial class AuthenticationSmartView : UserControl
    {
        public AuthenticationSmartView()
        {
            InitializeComponent();
        }
    }
}
