using System.Threading;

namespace NorteNor.Interop.Fingerprint
{
	/// <summary>
	/// The other half of MultiFingerEnrollmentScope: it follows one native multi-finger view;
	/// disposal drops the view, which the other half takes as the disposed state.
	/// </summary>
	internal partial class MultiFingerEnrollmentScope
	{
		public MultiFingerEnrollmentScope(LansaTo.MultiFingerEnrollmentView multiFingerEnrollmentView, SynchronizationContext synchronizationContext)
		{
			this.multiFingerEnrollmentView = multiFingerEnrollmentView;
			this.synchronizationContext = synchronizationContext;
			_scanRange = multiFingerEnrollmentView.ScanRange;
			_scanNumber = multiFingerEnrollmentView.ScanNumber;
			_currentFingers = (FingerPositions)multiFingerEnrollmentView.CurrentFingerMask;
			_maximumFingers = (FingerPositions)multiFingerEnrollmentView.MaximumFingerMask;
			_message = multiFingerEnrollmentView.FeedbackText;
			multiFingerEnrollmentView.ScanRangeChanged += MultiFingerEnrollmentView_ScanRangeChanged;
			multiFingerEnrollmentView.ScanNumberChanged += MultiFingerEnrollmentView_ScanNumberChanged;
			multiFingerEnrollmentView.QualityChanged += MultiFingerEnrollmentView_QualityChanged;
			multiFingerEnrollmentView.CurrentFingerMaskChanged += MultiFingerEnrollmentView_CurrentFingerMaskChanged;
			multiFingerEnrollmentView.MaximumFingerMaskChanged += MultiFingerEnrollmentView_MaximumFingerMaskChanged;
			multiFingerEnrollmentView.FeedbackTextChanged += MultiFingerEnrollmentView_FeedbackTextChanged;
			multiFingerEnrollmentView.PreviewBitmapHandleChanged += MultiFingerEnrollmentView_PreviewBitmapHandleChanged;
		}

		public void Dispose()
		{
			var view = multiFingerEnrollmentView;
			if (view == null)
			{
				return;
			}
			multiFingerEnrollmentView = null;
			view.ScanRangeChanged -= MultiFingerEnrollmentView_ScanRangeChanged;
			view.ScanNumberChanged -= MultiFingerEnrollmentView_ScanNumberChanged;
			view.QualityChanged -= MultiFingerEnrollmentView_QualityChanged;
			view.CurrentFingerMaskChanged -= MultiFingerEnrollmentView_CurrentFingerMaskChanged;
			view.MaximumFingerMaskChanged -= MultiFingerEnrollmentView_MaximumFingerMaskChanged;
			view.FeedbackTextChanged -= MultiFingerEnrollmentView_FeedbackTextChanged;
			view.PreviewBitmapHandleChanged -= MultiFingerEnrollmentView_PreviewBitmapHandleChanged;
		}
	}
}
