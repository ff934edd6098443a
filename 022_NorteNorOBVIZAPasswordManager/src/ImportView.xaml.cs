using System.Windows.Controls;

namespace NorteNor.OBVIZA.PasswordManager
{
    /// <summary>
    /// Interaction logic for ImportView.xaml
    /// </summary>
    public partial class ImportView : UserControl
    {
        public ImportView()
        {
            // The XAML declares no content, so this only loads the empty control.
            InitializeComponent();
        }
    }
}
