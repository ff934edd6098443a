using System.Windows.Controls;

namespace NorteNor.OBVIZA.Pin
{
    /// <summary>
    /// Caliburn.Micro pairs this view with SettingsViewModel by naming convention.
    /// </summary>
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
