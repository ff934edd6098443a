using System.Windows;

namespace NorteNor.OBVIZA
{
    /// <summary>
    /// Interaction logic for AuthenticationWindowView.xaml
    /// </summary>
    public partial class AuthenticationWindowView : Window
    {
        public AuthenticationWindowView()
        {
            InitializeComponent();
        }
    }
}
