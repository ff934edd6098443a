using System.Windows.Controls;

namespace NorteNor.OBVIZA
{
    /// <summary>
    /// Interaction logic for TriangleNotificationView.xaml
    /// </summary>
    public partial class TriangleNotificationView : UserControl
    {
        public TriangleNotificationView()
        {
            InitializeComponent();
        }
    }
}
