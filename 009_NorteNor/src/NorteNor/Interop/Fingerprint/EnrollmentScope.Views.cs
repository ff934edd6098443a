using System;
using System.Threading.Tasks;
using NorteNor.Interop.Core;
using LansaTo;
using DP = NorteNor.DP;

namespace NorteNor.Interop.Fingerprint
{
  /// <summary>
  /// The other half of EnrollmentScope: activation opens the native enrollment for the user of
  /// the operation, and each view that the native component makes current is handed on as the
  /// matching scope and event.
  /// </summary>
  internal sealed partial class EnrollmentScope
  {
    public void Activate()
    {
      using (disposingHelper.GetReadScope())
        using (activationHelper.GetWriteScope())
        using (DP.Trace.Hdr(this))
          try
          {
            this.ValidateNotDisposed(disposed);
            this.ValidateNotActivated(isActivated);

            if (fingerprintEnrollment == null)
            {
              fingerprintEnrollment = new FingerprintEnrollment();
              fingerprintEnrollment.CurrentViewChanged += FingerprintEnrollment_CurrentViewChanged;
              fingerprintEnrollment.IsReaderConnectedChanged += FingerprintEnrollment_IsReaderConnectedChanged;
            }
            fingerprintEnrollment.OperationHandle = userOperationCore.OperationHandle;
            RequiredFingersCount = DPEnvironment.DPApiCore.GetPolicyValue(PolicyKeysFingerprint.MinimumEnrolledFingers, 1);
            IsConnected = fingerprintEnrollment.IsReaderConnected;
            fingerprintEnrollment.Activate();
            isActivated = true;
          }
          catch (Exception ex)
          {
            DP.Trace.Error(ex);
            throw;
          }
    }

    public void Dispose()
    {
      using (activationHelper.GetDisposeScope())
      using (disposingHelper.GetDisposeScope())
      {
        if (disposed)
          return;
        if (isActivated)
          Deactivate();
        disposed = true;
        lock (viewLocker)
          CloseScopes(null);
        if (fingerprintEnrollment != null)
        {
          fingerprintEnrollment.CurrentViewChanged -= FingerprintEnrollment_CurrentViewChanged;
          fingerprintEnrollment.IsReaderConnectedChanged -= FingerprintEnrollment_IsReaderConnectedChanged;
        }
        SetSelectionView(null);
        fingerprintEnrollment = null;
      }
    }

    /// <summary>
    /// Runs off the native callback thread. Views are handled one at a time, and a view that is
    /// still current when the next notification is handled is not handed on twice.
    /// </summary>
    private void ProcessCurrentView()
    {
      using (disposingHelper.GetReadScope())
      using (DP.Trace.Hdr(this))
        try
        {
          lock (viewLocker)
          {
            if (disposed)
              return;
            var view = fingerprintEnrollment.CurrentView;
            if (view == processedView)
              return;
            processedView = view;
            var viewName = view == null ? null : ((IViewInformation)view).ViewName;
            DP.Trace.Message("Current view: " + viewName);
            CloseScopes(viewName);

            switch (viewName)
            {
              case ViewFingerSelection:
                SetSelectionView((FingerSelectionView)view);
                synchronizationContext.InvokeAsync(() =>
                {
                  EnrolledFingers = (FingerPositions)fingerSelectionView.EnrolledFingers;
                  CanSave = fingerSelectionView.IsCommitEnabled;
                  FingerSelecting(this, EventArgs.Empty);
                });
                break;

              case ViewFingerEnrollment:
                var singleScope = new SingleFingerEnrollmentScope((FingerEnrollmentView)view, synchronizationContext) { CurrentFinger = currentFinger };
                singleFingerEnrollmentScope = singleScope;
                synchronizationContext.InvokeAsync(() =>
                {
                  ReaderType = ReaderType.Touch;
                  FingerEnrollmentStarted(this, new FingerEnrollmentEventArgs(singleScope));
                });
                break;

              case ViewMultiFingerEnrollment:
                var multiScope = new MultiFingerEnrollmentScope((MultiFingerEnrollmentView)view, synchronizationContext);
                multiFingerEnrollmentScope = multiScope;
                synchronizationContext.InvokeAsync(() =>
                {
                  ReaderType = ReaderType.TouchMultifinger;
                  FingerEnrollmentStarted(this, new FingerEnrollmentEventArgs(multiScope));
                });
                break;

              case ViewReaderSelection:
                var selectionScope = new ReaderSelectionScope((ReaderSelectionView)view, synchronizationContext);
                readerSelectionScope = selectionScope;
                synchronizationContext.InvokeAsync(() => ReaderSelecting(this, new ReaderSelectionEventArgs(selectionScope)));
                break;

              case ViewMessage:
                MessageScope messageScope;
                lock (messageViewLocker)
                {
                  previousMessageView = (MessageView)view;
                  messageScope = new MessageScope(previousMessageView);
                }
                synchronizationContext.InvokeAsync(() => MessageReceived(this, new MessageEventArgs(messageScope)));
                break;
            }
          }
        }
        catch (Exception ex)
        {
          DP.Trace.Error(ex);
        }
    }

    /// <summary>
    /// Closes the scopes of the views that are no longer current: a finger enrollment that the
    /// native component left is completed, and a reader selection that it left has selected.
    /// </summary>
    private void CloseScopes(string viewName)
    {
      if (singleFingerEnrollmentScope != null && viewName != ViewFingerEnrollment)
      {
        if (!disposed)
          singleFingerEnrollmentScope.RaiseCompleted();
        singleFingerEnrollmentScope.Dispose();
        singleFingerEnrollmentScope = null;
        currentFinger = FingerPositions.Unknown;
      }
      if (multiFingerEnrollmentScope != null && viewName != ViewMultiFingerEnrollment)
      {
        if (!disposed)
          multiFingerEnrollmentScope.RaiseCompleted();
        multiFingerEnrollmentScope.Dispose();
        multiFingerEnrollmentScope = null;
      }
      if (readerSelectionScope != null && viewName != ViewReaderSelection)
      {
        if (!disposed)
          readerSelectionScope.RaiseReaderSelected();
        readerSelectionScope.Dispose();
        readerSelectionScope = null;
      }
    }

    private void SetSelectionView(FingerSelectionView view)
    {
      if (fingerSelectionView == view)
        return;
      if (fingerSelectionView != null)
      {
        fingerSelectionView.EnrolledFingersChanged -= FingerSelectionView_EnrolledFingersChanged;
        fingerSelectionView.IsCommitEnabledChanged -= FingerSelectionView_IsCommitEnabledChanged;
      }
      fingerSelectionView = view;
      if (fingerSelectionView != null)
      {
        fingerSelectionView.EnrolledFingersChanged += FingerSelectionView_EnrolledFingersChanged;
        fingerSelectionView.IsCommitEnabledChanged += FingerSelectionView_IsCommitEnabledChanged;
      }
    }

    private readonly object viewLocker = new object();
    private object processedView;
  }
}
