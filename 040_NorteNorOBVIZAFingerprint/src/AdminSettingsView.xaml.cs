using System.Windows.Controls;

namespace NorteNor.OBVIZA.Fingerprint {
  /// <summary>
  /// Interaction logic for AdminSettingsView.xaml
  /// </summary>
  public partial class AdminSettingsView : UserControl {
    /// <summary>
    /// This code-behind only loads the XAML; the view model holds the logic.
    /// </summary>
    public AdminSettingsView() {
      InitializeComponent();
    }
  }
}
