/*
 * WPF control code-behind that forwards a hyperlink click to its view model's ResetSystem method.
 */
using System.Windows;
using System.Windows.Controls;

namespace NorteNor.OBVIZA.Management
{
    /// <summary>
    /// MyPoliciesView
    /// </summary>
    public partial class MyPoliciesView : UserControl
    {
        public MyPoliciesView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// DataContext must already hold a MyPoliciesViewModel; otherwise the cast or call throws.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            ((MyPoliciesViewModel)this.DataContext).ResetSystem();
        }
    }
}
