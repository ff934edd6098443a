/*
 * Code-behind for the user information control that, after loading its markup, switches the name
 * and group text to the system active-caption text brush when high contrast is on.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NorteNor.OBVIZA.Console
{
    /// <summary>
    /// Interaction logic for UserInformationView.xaml
    /// </summary>
    public partial class UserInformationView : UserControl
    {
        public UserInformationView()
        {
            InitializeComponent();
            if (SystemParameters.HighContrast)
            {
                UserName.Foreground = SystemColors.ActiveCaptionTextBrush;
                UserGroup.Foreground = SystemColors.ActiveCaptionTextBrush;
            }
        }
    }
}
