using System.Windows.Controls;

namespace NorteNor.OBVIZA.Fingerprint {
  /// <summary>
  /// Interaction logic for AuthenticationView.xaml
  /// </summary>
  public partial class AuthenticationView : UserControl {
    /// <summary>
    /// This code-behind only loads the XAML; the view model holds the logic.
    /// </summary>
    public AuthenticationView() {
      InitializeComponent();
    }
  }
}
