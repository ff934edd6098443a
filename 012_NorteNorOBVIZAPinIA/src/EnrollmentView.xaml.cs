/*
 * Code-behind for the enrollment view; its constructor only loads the XAML through
 * InitializeComponent.
 */
using System.Windows.Controls;


namespace NorteNor.OBVIZA.Pin.IA
{
    public partial class EnrollmentView
    {
        public EnrollmentView()
        {
            InitializeComponent();
        }
    }
}
