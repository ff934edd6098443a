using System.Windows.Controls;

namespace NorteNor.OBVIZA.RecoveryQuestions
{
    /// <summary>
    /// Interaction logic for SettingsPageView.xaml
    /// </summary>
    public partial class SettingsPageView : UserControl
    {
        /// <summary>
        /// Caliburn.Micro pairs this view with SettingsPageViewModel by naming convention.
        /// </summary>
        public SettingsPageView()
        {
            InitializeComponent();
        }
    }
}
