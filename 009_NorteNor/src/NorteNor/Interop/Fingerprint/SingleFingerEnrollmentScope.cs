/*
 * Exposes the progress of a single finger's enrollment as change-notifying properties.
 * Notifications from fingerEnrollmentView are ignored once the scope is disposed; otherwise the
 * value is read on the notifying thread and the assignment is posted to the synchronization
 * context. Cancel clicks the view's cancel control and waits on a TaskCompletionSource that
 * RaiseCompleted resolves; when no cancellation is pending, RaiseCompleted posts the Completed
 * event instead.
 */
using System;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using NorteNor.Interop.Core;
using LansaTo;
using DP = NorteNor.DP;

namespace NorteNor.Interop.Fingerprint
{
  // http://msdn.microsoft.com/en-us/library/ms404711%28v=VS.100%29.aspx#PropertyChangedSupport
  internal sealed partial class SingleFingerEnrollmentScope : ISingleFingerEnrollmentScope, INotifyPropertyChanged, IDisposable
  {
    #region ISingleFingerEnrollmentScope

    public int ScanRange
    {
      get { return _scanRange; }
      private set
      {
        if (_scanRange == value) return;
        _scanRange = value;
        OnPropertyChanged();
      }
    }
    private int _scanRange;

    public int ScanNumber
    {
      get { return _scanNumber; }
      private set
      {
        if (_scanNumber == value) return;
        _scanNumber = value;
        OnPropertyChanged();
      }
    }
    private int _scanNumber;

    public string Message
    {
      get { return _message; }
      private set
      {
        if (_message == value) return;
        _message = value;
        OnPropertyChanged();
      }
    }
    private string _message;

    /// <summary>
    /// Unlike the progress properties, IsScanFailure and CurrentFinger have public setters, so code
    /// outside this class can change them.
    /// </summary>
    public bool IsScanFailure
    {
      get { return _isScanFailure; }
        set
        {
          if (_isScanFailure == value) return;
          _isScanFailure = value;
          OnPropertyChanged();
        }
    }
    private bool _isScanFailure;

    public FingerPositions CurrentFinger
    {
      get { return _currentFinger; }
      set
      {
        if (_currentFinger == value) return;
        _currentFinger = value;
        OnPropertyChanged();
      }
    }
    private FingerPositions _currentFinger;

    public event EventHandler<EventArgs> Completed = (sender, args) => { };
    #endregion

    #region INotifyPropertyChanged
    public event PropertyChangedEventHandler PropertyChanged = (sender, args) => { };

    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion

    /// <summary>
    /// While a cancellation is pending, completion only resolves the Cancel task and Completed is
    /// not raised; TrySetResult makes a repeated call a no-op rather than an exception.
    /// </summary>
    public void RaiseCompleted()
    {
      if (cancellationTaskSource != null)
      {
        cancellationTaskSource.TrySetResult(0);
        return;
      }

      this.ValidateNotDisposed(disposed);
      synchronizationContext.InvokeAsync(() => Completed(this, EventArgs.Empty));
    }

    /// <summary>
    /// A second Cancel while one is pending does not click cancel again; it awaits the same task,
    /// so both callers resume when RaiseCompleted resolves it.
    /// </summary>
    public async Task Cancel()
    {
      using (DP.Trace.Hdr(this))
        using (disposingHelper.GetReadScope())
          try
          {
            this.ValidateNotDisposed(disposed);

            if (cancellationTaskSource != null)
            {
              await cancellationTaskSource.Task;
              return;
            }

            // The source is created before the click, so a completion raised during CancelClick
            // finds it and resolves this wait.
            cancellationTaskSource = new TaskCompletionSource<int>();
            fingerEnrollmentView.CancelClick();
            await cancellationTaskSource.Task;
          }
          catch (Exception ex)
          {
            DP.Trace.Error(ex);
            throw;
          }
    }

    private void FingerEnrollmentView_ScanRangeChanged()
    {
      using (disposingHelper.GetReadScope())
        if (disposed)
          return;

      // Read before posting, so the posted lambda applies the value seen at notification time.
      var scanRange = fingerEnrollmentView.ScanRange;
      synchronizationContext.InvokeAsync(() => ScanRange = scanRange);
    }

    private void FingerEnrollmentView_ScanNumberChanged()
    {
      using (disposingHelper.GetReadScope())
        if (disposed)
          return;
      
      var scanNumber = fingerEnrollmentView.ScanNumber;
      synchronizationContext.InvokeAsync(() =>
      {
        // A new scan number clears the failure flag set by a rejected scan.
        ScanNumber = scanNumber;
        IsScanFailure = false;
      });
    }

    private void FingerEnrollmentView_FeedbackTextChanged()
    {
      using (disposingHelper.GetReadScope())
        if (disposed)
          return;

      var feedbackText = fingerEnrollmentView.FeedbackText;
      synchronizationContext.InvokeAsync(() => Message = feedbackText);
    }

    private void FingerEnrollmentView_ScanRejected()
    {
      using (disposingHelper.GetReadScope())
        if (disposed)
          return;
      
      synchronizationContext.InvokeAsync(() =>
      {
        // Setting false then true raises a PropertyChanged for true on every rejection; because
        // the setter skips unchanged values, a second rejection in a row would otherwise raise
        // nothing.
        IsScanFailure = false;
        IsScanFailure = true;
      });
    }

    #region Private members
    private FingerEnrollmentView fingerEnrollmentView;
    private readonly SynchronizationContext synchronizationContext;
    private TaskCompletionSource<int> cancellationTaskSource;
    private ReadWriteHelper disposingHelper;
    private volatile bool disposed;
    #endregion
  }
}
