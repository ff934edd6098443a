using System.Windows;

namespace NorteNor.OBVIZA.Management
{
    /// <summary>
    /// Interaction logic for PolicyItemEditorView.xaml
    /// </summary>
    public partial class PolicyItemEditorView
    {
        /// <summary>
        /// Bindings and button actions are declared in the XAML.
        /// </summary>
        public PolicyItemEditorView()
        {
            InitializeComponent();
        }
    }
}
