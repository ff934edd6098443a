using System.Windows.Controls;

namespace NorteNor.OBVIZA.Management
{
    /// <summary>
    /// Interaction logic for AdministrativeView.xaml
    /// </summary>
    public partial class AdministrativeView : UserControl
    {
        /// <summary>
        /// Standard WPF code-behind; behavior lives in AdministrativeViewModel.
        /// </summary>
        public AdministrativeView()
        {
            InitializeComponent();
        }
    }
}
