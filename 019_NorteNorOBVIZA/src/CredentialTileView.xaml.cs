using System.Windows.Controls;

namespace NorteNor.OBVIZA
{
    /// <summary>
    /// Interaction logic for CredentialTileView.xaml
    /// </summary>
    public partial class CredentialTileView : UserControl
    {
        public CredentialTileView()
        {
            InitializeComponent();
        }
    }
}
