/*
 * Wraps a fingerprint enrollment engine session for one user operation and exposes its state as
 * change-notifying properties. Before any notification from the engine or the finger selection
 * view is applied, the disposed flag is checked. The update is then applied through the shared
 * SynchronizationContext, so PropertyChanged is raised there rather than on the notifying thread.
 * Public calls take read or write scopes on two ReadWriteHelper instances and validate the
 * activated and disposed flags before touching the engine. Save commits the selection view and
 * reports to the user operation core whether any finger is enrolled.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using NorteNor.Interop.Core;
using LansaTo;
using DP = NorteNor.DP;

namespace NorteNor.Interop.Fingerprint
{
  internal sealed partial class EnrollmentScope : IEnrollmentScope, INotifyPropertyChanged, IDisposable
  {
    private const string ViewPasswordAuthentication     = "PasswordAuthentication";
    private const string ViewFingerprintAuthentication  = "FingerprintAuthentication";
    private const string ViewFingerSelection            = "FingerSelection";
    private const string ViewLiteEnrollment             = "LiteEnrollment";
    private const string ViewFingerEnrollment           = "FingerEnrollment";
    private const string ViewMultiFingerEnrollment      = "MultiFingerEnrollment";
    private const string ViewReaderSelection            = "ReaderSelection";
    private const string ViewMessage                    = "Message";

    #region Public API

    #region IEnrollmentScope

    /// <summary>
    /// Each setter returns early when the value is unchanged, so PropertyChanged fires only on a
    /// real change; the setters are private, so only this class updates these properties.
    /// </summary>
    public FingerPositions EnrolledFingers
    {
      get { return _enrolledFingers; }
      private set
      {
        if (_enrolledFingers == value) return;
        _enrolledFingers = value;
        OnPropertyChanged();
      }
    }
    private FingerPositions _enrolledFingers;

    public bool CanSave
    {
      get { return _canSave; }
      private set
      {
        if (_canSave == value) return;
        _canSave = value;
        OnPropertyChanged();
      }
    }
    private bool _canSave;
    
    public bool IsConnected
    {
      get { return _isConnected; }
      private set
      {
        if (_isConnected == value) return;
        _isConnected = value;
        OnPropertyChanged();
      }
    }
    private bool _isConnected;

    public ReaderType ReaderType
    {
      get { return _readerType; }
      private set {
        if (_readerType == value) return;
        _readerType = value;
        OnPropertyChanged();
      }
    }
    private ReaderType _readerType;

    public StorageType StorageType
    {
      get { return _storageType; }
      private set
      {
        if (_storageType == value) return;
        _storageType = value;
        OnPropertyChanged();
      }
    }
    private StorageType _storageType;

    public int RequiredFingersCount { get; private set; }

    /// <summary>
    /// Events start with an empty handler, so they can be raised without a null check even when
    /// nothing has subscribed.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged = (sender, args) => { };
    public event EventHandler<EventArgs> FingerSelecting = (sender, args) => { };
    public event EventHandler<ReaderSelectionEventArgs> ReaderSelecting = (sender, args) => { };
    public event EventHandler<MessageEventArgs> MessageReceived = (sender, args) => { };
    public event EventHandler<FingerEnrollmentEventArgs> FingerEnrollmentStarted = (sender, args) => { };

    #endregion

    public EnrollmentScope(IUserOperationCore userOperationCore, SynchronizationContext synchronizationContext)
    {
      this.userOperationCore = userOperationCore;
      this.synchronizationContext = synchronizationContext;
      this.activationHelper = new ReadWriteHelper();
      this.disposingHelper = new ReadWriteHelper();
    }

    #endregion

    #region Private API

    #region INotifyPropertyChanged

    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion

    #region IEnrollmentScope

    /// <summary>
    /// Holds a read scope on disposingHelper and a write scope on activationHelper, while
    /// SelectFinger and Save hold read scopes on activationHelper. isActivated is cleared only
    /// after the engine's Deactivate returns, so if that call throws, the scope stays marked active
    /// and the exception is traced and rethrown.
    /// </summary>
    public void Deactivate()
    {
      using (disposingHelper.GetReadScope())
        using (activationHelper.GetWriteScope())
        using (DP.Trace.Hdr(this))
          try
          {
            this.ValidateNotDisposed(disposed);
            this.ValidateActivated(isActivated);
            fingerprintEnrollment.Deactivate();
            isActivated = false;
          }
          catch (Exception ex)
          {
            DP.Trace.Error(ex);
            throw;
          }
    }

    /// <summary>
    /// Requires an activated, undisposed scope, a connected reader, the finger selection view as
    /// the current view and no single-finger enrollment in progress; the view receives the finger
    /// position cast to uint.
    /// </summary>
    public void SelectFinger(FingerPositions fingerPosition)
    {
      using (activationHelper.GetReadScope())
        using (disposingHelper.GetReadScope())
          using (DP.Trace.Hdr(this))
            try
            {
              this.ValidateActivated(isActivated);
              this.ValidateNotDisposed(disposed);

              if (!fingerprintEnrollment.IsReaderConnected)
                throw new InvalidOperationException("Can not start enrollment until reader is not connected.");

              VerifySelectionView();
              
              if(singleFingerEnrollmentScope != null)
                throw new InvalidOperationException("Can not perform any action, while finger enrollment process is not completed.");

              // The finger is recorded before the click so handlers raised by the click can see
              // it; any failure resets it to Unknown.
              currentFinger = fingerPosition;
              fingerSelectionView.FingerClicked((uint) fingerPosition);
            }
            catch (Exception ex)
            {
              // Reached by any failure above, including the validations, so currentFinger never
              // keeps a position whose selection failed.
              currentFinger = FingerPositions.Unknown;
              DP.Trace.Error(ex);
              throw;
            }
    }

    public void Save()
    {
      using (activationHelper.GetReadScope())
        using (disposingHelper.GetReadScope())
          using (DP.Trace.Hdr(this))
            try
            {
              this.ValidateNotDisposed(disposed);
              this.ValidateActivated(isActivated);

              VerifySelectionView();
              fingerSelectionView.CommitChanges();
              // EnrolledFingers holds the value last applied by
              // FingerSelectionView_EnrolledFingersChanged on the synchronization context; a value
              // of 0 gives isEnrolled false, and any set finger bit gives true.
              var isEnrolled = (uint)EnrolledFingers != 0;
              DP.Trace.Message("IsEnrolled: {0}", isEnrolled);
              this.userOperationCore.SetCredentialEnrollmentState(CredentialTypes.Fingerprint, isEnrolled);
            }
            catch (Exception ex)
            {
              DP.Trace.Error(ex);
              throw;
            }
    }

    #endregion

    #region FingerprintEnrollment event's handlers

    /// <summary>
    /// Returns if already disposed, otherwise runs ProcessCurrentView on the thread pool; the
    /// handler returns without waiting for it, so the engine's notification is not held up by view
    /// processing.
    /// </summary>
    private void FingerprintEnrollment_CurrentViewChanged()
    {
      using (DP.Trace.Hdr(this))
      {
        using (disposingHelper.GetReadScope())
          if (disposed)
            return;

        Task.Run(() => ProcessCurrentView());
      }
    }

    private void FingerprintEnrollment_IsReaderConnectedChanged()
    {
      using (disposingHelper.GetReadScope())
        if (disposed)
          return;

      // The reader state is read inside the posted lambda, so IsConnected gets the value current
      // when the context runs it, not the value when the notification arrived.
      synchronizationContext.InvokeAsync(() => IsConnected = fingerprintEnrollment.IsReaderConnected);
    }

    private void FingerSelectionView_IsCommitEnabledChanged()
    {
      using (disposingHelper.GetReadScope())
        if (disposed)
          return;
      
      synchronizationContext.InvokeAsync(() => CanSave = fingerSelectionView.IsCommitEnabled);
    }

    private void FingerSelectionView_EnrolledFingersChanged()
    {
      using (disposingHelper.GetReadScope())
        if (disposed)
          return;
      
      // The lambda returns a value, so the InvokeAsync<T> overload taking Func<T> is chosen; its
      // task result is the same cast value assigned to EnrolledFingers.
      synchronizationContext.InvokeAsync(() =>
      {
        var enrolledFingers = (FingerPositions)fingerSelectionView.EnrolledFingers;
        EnrolledFingers = enrolledFingers;
        return enrolledFingers;
      });
    }

    #endregion

    #region Private members

    private readonly IUserOperationCore userOperationCore;
    private readonly SynchronizationContext synchronizationContext;
    private FingerprintEnrollment fingerprintEnrollment;
    private FingerSelectionView fingerSelectionView;
    private SingleFingerEnrollmentScope singleFingerEnrollmentScope;
    private MultiFingerEnrollmentScope multiFingerEnrollmentScope;
    private ReaderSelectionScope readerSelectionScope;
    /// <summary>
    /// Finger passed to the last SelectFinger call; reset to FingerPositions.Unknown when that call
    /// fails.
    /// </summary>
    private FingerPositions currentFinger;
    private ReadWriteHelper activationHelper;
    private volatile bool isActivated;
    private ReadWriteHelper disposingHelper;
    private volatile bool disposed;
    private MessageView previousMessageView;
    private readonly object messageViewLocker = new object();

    /// <summary>
    /// Throws when the engine has no current view, or when fingerSelectionView is null; the second
    /// message names the engine's current view through IViewInformation.
    /// </summary>
    private void VerifySelectionView()
    {
      if (fingerprintEnrollment.CurrentView == null)
        throw new InvalidOperationException("Current view is null.");

      if (fingerSelectionView == null)
        throw new InvalidOperationException(string.Format("Unexpected view: {0}", ((IViewInformation)fingerprintEnrollment.CurrentView).ViewName));
    }

    #endregion

    #endregion
  }
}
