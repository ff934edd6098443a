using Caliburn.Micro;

namespace NorteNor.OBVIZA.Fingerprint {
  /// <summary>
  /// The other half of AuthenticationViewModel: when its tile is deactivated the reader stops
  /// listening and the per-activation view is released, so the next activation builds a new one.
  /// </summary>
  public partial class AuthenticationViewModel {
    private void OnTileDeactivated(object sender, DeactivationEventArgs e) {
      if (fingerprintAuthenticationView == null) {
        return;
      }

      fingerprintAuthenticationView.StopListening();
      fingerprintAuthenticationView.FeedbackTextChanged -= FingerprintAuth_FeedbackTextChanged;

      fingerprintAuth.IsReaderConnectedChanged -= FingerprintAuth_IsReaderConnectedChanged;
      fingerprintAuth.AuthenticationSucceeded -= FingerprintAuth_AuthenticationSucceeded;
      fingerprintAuth.AuthenticationFailed -= FingerprintAuth_AuthenticationFailed;

      fingerprintAuthenticationView = null;
      tile.Content = null;
    }
  }
}
