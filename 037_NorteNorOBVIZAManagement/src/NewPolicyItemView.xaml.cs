/*
 * Code-behind for a WPF user control that only loads its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace NorteNor.OBVIZA.Management
{
    public partial class NewPolicyItemView : UserControl
    {
        public NewPolicyItemView()
        {
            this.InitializeComponent();
        }
    }
}
