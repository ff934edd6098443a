using System.Windows.Controls;

namespace NorteNor.OBVIZA.Management
{
    /// <summary>
    /// Interaction logic for PolicyItemNewView.xaml
    /// </summary>
    public partial class PolicyItemNewView : UserControl
    {
        /// <summary>
        /// The XAML declares no content, so this view renders empty.
        /// </summary>
        public PolicyItemNewView()
        {
            InitializeComponent();
        }
    }
}
