using System.Windows.Controls;

namespace NorteNor.OBVIZA
{
    /// <summary>
    /// Interaction logic for TabScreenView.xaml
    /// </summary>
    public partial class TabScreenView : UserControl
    {
        public TabScreenView()
        {
            InitializeComponent();
        }
    }
}
