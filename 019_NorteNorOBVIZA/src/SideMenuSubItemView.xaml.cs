using System.Windows.Controls;

namespace NorteNor.OBVIZA
{
    /// <summary>
    /// Interaction logic for SideMenuSubItemView.xaml
    /// </summary>
    public partial class SideMenuSubItemView : UserControl
    {
        public SideMenuSubItemView()
        {
            InitializeComponent();
        }
    }
}
