/*
 * Code-behind for the face enrollment page; InitializeComponent loads the controls declared in its
 * XAML.
 */
using System.Windows.Controls;

namespace Intel.Authenticate.Face
{
    /// <summary>
    /// Interaction logic for IntelFaceEnrollmentPageView.xaml
    /// </summary>
    public partial class IntelFaceEnrollmentPageView : UserControl
    {
        public IntelFaceEnrollmentPageView()
        {
            InitializeComponent();
        }
    }
}
