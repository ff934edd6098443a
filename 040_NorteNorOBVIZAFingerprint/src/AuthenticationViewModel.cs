/*
 * Drives the fingerprint sign-in tile. When the tile is activated, it builds a
 * FingerprintAuthenticationView around a shared FingerprintAuth, subscribes to its events and
 * opens it; if the tile is still active, it shows the tile content and starts listening. Events
 * from FingerprintAuth are moved onto the UI thread. A success turns the operation handle into a
 * user operation for the authentication state, and a failure navigates back to this view model.
 * Message mirrors the view's feedback text, and the tile notification reflects whether the reader
 * is connected.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using NorteNor.Interop;
using NorteNor.Interop.Core;
using LansaTo;


namespace NorteNor.OBVIZA.Fingerprint {
  [Extension("634B727E-D8A3-48B0-9321-997F80220021", "31183B31-37D0-4AFA-B581-FDAC3E3A239D")]
  public partial class AuthenticationViewModel : Screen, IExtension {
    private readonly IUserOperationFactory userOperationFactory;
    private readonly INavigationManager navigationManager;
    private readonly IAuthenticationState authenticationState;
    private readonly IPlatformProvider platformProvider;
    private readonly AuthenticationTileViewModel tile;

    private string _message;

    /// <summary>
    /// Created once in Ctor and handed to each FingerprintAuthenticationView built on tile
    /// activation.
    /// </summary>
    private FingerprintAuth fingerprintAuth;
    /// <summary>
    /// Null until the tile is activated; UpdateMessage and UpdateWarning do nothing while it is
    /// null.
    /// </summary>
    private FingerprintAuthenticationView fingerprintAuthenticationView;

    /// <summary>
    /// When true, UpdateWarning clears the notification even if no reader is connected.
    /// </summary>
    private bool isAuthenticated;

    public AuthenticationViewModel(IUserOperationFactory userOperationFactory, INavigationManager navigationManager, IAuthenticationState authenticationState, IPlatformProvider platformProvider, AuthenticationTileViewModel tile) {
      this.userOperationFactory = userOperationFactory;
      this.navigationManager = navigationManager;
      this.authenticationState = authenticationState;
      this.platformProvider = platformProvider;
      this.tile = tile;

      Ctor();
    }

    public string Message {
      get { return _message; }
      private set {
        if (_message == value) {
          return;
        }

        _message = value;
        NotifyOfPropertyChange(nameof(Message));
      }
    }

    private void Ctor() {
      fingerprintAuth = new FingerprintAuth();

      tile.Activated += OnTileActivated;
      tile.Deactivated += OnTileDeactivated;
    }

    private async void OnTileActivated(object sender, ActivationEventArgs e) {
      // Expects no view left over from an earlier activation.
      DP.Trace.Assert(fingerprintAuthenticationView == null);

      fingerprintAuthenticationView = new FingerprintAuthenticationView {
        FingerprintAuth = fingerprintAuth
      };

      fingerprintAuthenticationView.FeedbackTextChanged += FingerprintAuth_FeedbackTextChanged;

      fingerprintAuth.IsReaderConnectedChanged += FingerprintAuth_IsReaderConnectedChanged;
      fingerprintAuth.AuthenticationSucceeded += FingerprintAuth_AuthenticationSucceeded;
      fingerprintAuth.AuthenticationFailed += FingerprintAuth_AuthenticationFailed;

      // The tile may be deactivated while the view opens, so IsActive is checked again before
      // setting the content and before listening.
      await fingerprintAuthenticationView.OpenAsync();

      if (tile.IsActive) {
        tile.Content = new AuthenticationTileContentView {
          DataContext = this
        };
      }

      if (tile.IsActive) {
        fingerprintAuthenticationView.StartListening();
      }

      UpdateWarning();
    }

    protected override void OnActivate() {
      base.OnActivate();

      UpdateMessage();
    }

    private async void OnAuthenticationSucceeded() {
      if (!tile.IsActive) {
        return;
      }

      UpdateMessage();
      isAuthenticated = false;
      tile.Notification = null;

      // A user operation is created only when the authentication state has none yet. Creation and
      // the COM calls run on a pool thread through Task.Run, and the continuation after the await
      // sets the identified user.
      if (authenticationState.UserOperation == null) {
        var userOperation = await Task.Run(() => {
          var operation = userOperationFactory.Create(fingerprintAuth.OperationHandle);
          var userOperationCore = operation.ValidateUserOperationCore();
          userOperationCore.ComOperation.ReleaseOwnership();
          userOperationCore.ComOperation.Attach(userOperationCore.ComOperation.Operation, validate: true);
          return operation;
        });
        authenticationState.SetIdentifiedUser(userOperation, CredentialTypes.Fingerprint);
      }
    }

    private async void OnAuthenticationFailed() {
      if (!tile.IsActive) {
        return;
      }

      UpdateMessage();

      // A failed match reloads this same screen through the navigation manager.
      await navigationManager.NavigateToAsync<AuthenticationViewModel>();
    }

    private void FingerprintAuth_AuthenticationSucceeded() {
      // Each FingerprintAuth handler only queues its work with BeginOnUIThread, because the real
      // handlers touch tile and binding state.
      platformProvider.BeginOnUIThread(OnAuthenticationSucceeded);
    }

    private void FingerprintAuth_AuthenticationFailed() {
      platformProvider.BeginOnUIThread(OnAuthenticationFailed);
    }

    private void FingerprintAuth_IsReaderConnectedChanged() {
      platformProvider.BeginOnUIThread(() => UpdateWarning());
    }

    private void FingerprintAuth_FeedbackTextChanged() {
      platformProvider.BeginOnUIThread(() => UpdateMessage());
    }

    private void UpdateWarning(string warning=null) {
      using (DP.Trace.Hdr<AuthenticationViewModel>(this, nameof(UpdateWarning))) {
        if (fingerprintAuthenticationView == null) {
          return;
        }

        DP.Trace.Message("isAuthenticated: {0}, fingerprintAuth.IsReaderConnected: {1}", isAuthenticated, fingerprintAuth.IsReaderConnected);

        // An explicit warning wins; otherwise authentication or a connected reader clears the
        // notice. With no argument, no authentication and a disconnected reader, the
        // reader-not-connected triangle is shown.
        if (!string.IsNullOrEmpty(warning)) {
          tile.Notification = new TriangleNotificationViewModel(warning);
        }
        else if (isAuthenticated || fingerprintAuth.IsReaderConnected) {
          tile.Notification = null;
        }
        else {
          tile.Notification = new TriangleNotificationViewModel(Properties.Resources.Authentication_ReaderNotConnected);
        }

        DP.Trace.Message("tile.Notification: {0}", tile.Notification);
      }
    }

    private void UpdateMessage() {
      using (DP.Trace.Hdr<AuthenticationViewModel>(this, nameof(UpdateMessage))) {
        if (fingerprintAuthenticationView == null) {
          return;
        }

        Message = fingerprintAuthenticationView.FeedbackText;
        DP.Trace.Message("Message: {0}", Message);
      }
    }
  }
}
