/*
 * Code-behind for the enrollment view; InitializeComponent loads its XAML.
 */
using System.Windows.Controls;

namespace NorteNor.OBVIZA.Bluetooth.IA
{
    public partial class EnrollmentView : UserControl
    {
        public EnrollmentView()
        {
            InitializeComponent();
        }
    }
}
