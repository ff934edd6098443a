using System.Windows.Controls;

namespace NorteNor.OBVIZA
{
    /// <summary>
    /// Interaction logic for HomeTileView.xaml
    /// </summary>
    public partial class HomeTileView : UserControl
    {
        public HomeTileView()
        {
            InitializeComponent();
        }
    }
}
