using System.Windows.Controls;

namespace NorteNor.OBVIZA.Console.SecuritySetup
{
    public partial class WelcomeView : UserControl
    {
        public WelcomeView()
        {
            InitializeComponent();
        }
    }
}
