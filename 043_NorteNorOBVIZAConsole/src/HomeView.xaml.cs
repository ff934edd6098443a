using System.Windows.Controls;

namespace NorteNor.OBVIZA.Console
{
    public partial class HomeView : UserControl
    {
        public HomeView()
        {
            InitializeComponent();
        }
    }
}
