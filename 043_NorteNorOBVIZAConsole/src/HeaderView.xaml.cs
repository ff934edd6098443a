using System.Windows.Controls;

namespace NorteNor.OBVIZA.Console
{
    public partial class HeaderView : UserControl
    {
        public HeaderView()
        {
            InitializeComponent();
        }
    }
}
