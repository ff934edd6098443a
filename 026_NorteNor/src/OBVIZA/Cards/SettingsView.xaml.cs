using System.Windows.Controls;

namespace NorteNor.OBVIZA.Cards
{
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
