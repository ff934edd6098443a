using System.Windows.Controls;

namespace NorteNor.OBVIZA.Fingerprint {
  /// <summary>
  /// The reader's feedback shown on the fingerprint tile while it is active; its data context is
  /// the AuthenticationViewModel.
  /// </summary>
  public partial class AuthenticationTileContentView : UserControl {
    public AuthenticationTileContentView() {
      InitializeComponent();
    }
  }
}
