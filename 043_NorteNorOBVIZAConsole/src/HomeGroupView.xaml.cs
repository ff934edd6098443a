using System.Windows.Controls;

namespace NorteNor.OBVIZA.Console
{
    public partial class HomeGroupView : UserControl
    {
        public HomeGroupView()
        {
            InitializeComponent();
        }
    }
}
