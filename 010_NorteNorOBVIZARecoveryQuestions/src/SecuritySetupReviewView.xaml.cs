/*
 * Code-behind for a WPF user control; its constructor only loads the XAML layout through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace NorteNor.OBVIZA.RecoveryQuestions
{
    /// <summary>
    /// Interaction logic for SecuritySetupReviewView.xaml
    /// </summary>
    public partial class SecuritySetupReviewView : UserControl
    {
        public SecuritySetupReviewView()
        {
            InitializeComponent();
        }
    }
}
