using System.Threading;
using LansaTo;

namespace NorteNor.Interop.Fingerprint
{
  /// <summary>
  /// The other half of SingleFingerEnrollmentScope: it follows one native finger enrollment view
  /// from creation to disposal.
  /// </summary>
  internal sealed partial class SingleFingerEnrollmentScope
  {
    public SingleFingerEnrollmentScope(FingerEnrollmentView fingerEnrollmentView, SynchronizationContext synchronizationContext)
    {
      this.fingerEnrollmentView = fingerEnrollmentView;
      this.synchronizationContext = synchronizationContext;
      disposingHelper = new ReadWriteHelper();
      _scanRange = fingerEnrollmentView.ScanRange;
      _scanNumber = fingerEnrollmentView.ScanNumber;
      _message = fingerEnrollmentView.FeedbackText;
      fingerEnrollmentView.ScanRangeChanged += FingerEnrollmentView_ScanRangeChanged;
      fingerEnrollmentView.ScanNumberChanged += FingerEnrollmentView_ScanNumberChanged;
      fingerEnrollmentView.FeedbackTextChanged += FingerEnrollmentView_FeedbackTextChanged;
      fingerEnrollmentView.ScanRejected += FingerEnrollmentView_ScanRejected;
    }

    public void Dispose()
    {
      using (disposingHelper.GetDisposeScope())
      {
        if (disposed)
          return;
        fingerEnrollmentView.ScanRangeChanged -= FingerEnrollmentView_ScanRangeChanged;
        fingerEnrollmentView.ScanNumberChanged -= FingerEnrollmentView_ScanNumberChanged;
        fingerEnrollmentView.FeedbackTextChanged -= FingerEnrollmentView_FeedbackTextChanged;
        fingerEnrollmentView.ScanRejected -= FingerEnrollmentView_ScanRejected;
        disposed = true;
      }
    }
  }
}
