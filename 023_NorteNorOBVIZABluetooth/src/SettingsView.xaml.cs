using System.Windows.Controls;

namespace NorteNor.OBVIZA.Bluetooth
{
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
