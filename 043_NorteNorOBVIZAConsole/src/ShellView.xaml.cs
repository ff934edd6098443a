using System.Windows.Controls;

namespace NorteNor.OBVIZA.Console
{
    public partial class ShellView : UserControl
    {
        public ShellView()
        {
            InitializeComponent();
        }
    }
}
