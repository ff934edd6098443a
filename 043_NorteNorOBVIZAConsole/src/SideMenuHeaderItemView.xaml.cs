using System.Windows.Controls;

namespace NorteNor.OBVIZA.Console
{
    public partial class SideMenuHeaderItemView : TreeViewItem
    {
        public SideMenuHeaderItemView()
        {
            InitializeComponent();
        }
    }
}
