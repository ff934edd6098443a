using System.Windows.Controls;

namespace NorteNor.OBVIZA
{
    /// <summary>
    /// Interaction logic for PopupMessageView.xaml
    /// </summary>
    public partial class PopupMessageView : UserControl
    {
        public PopupMessageView()
        {
            InitializeComponent();
        }
    }
}
