using System.Windows.Controls;

namespace NorteNor.OBVIZA.Pin
{
    /// <summary>
    /// Caliburn.Micro pairs this view with EnrollmentViewModel by naming convention.
    /// </summary>
    public partial class EnrollmentView : UserControl
    {
        public EnrollmentView()
        {
            InitializeComponent();
        }
    }
}
