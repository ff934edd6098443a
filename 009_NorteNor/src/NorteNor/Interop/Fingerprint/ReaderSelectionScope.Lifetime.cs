using System.Threading;

namespace NorteNor.Interop.Fingerprint
{
	/// <summary>
	/// The other half of ReaderSelectionScope: it follows one native reader selection view;
	/// disposal drops the view, after which its callbacks are ignored.
	/// </summary>
	internal partial class ReaderSelectionScope
	{
		public ReaderSelectionScope(LansaTo.ReaderSelectionView readerSelectionView, SynchronizationContext synchronizationContext)
		{
			this.readerSelectionView = readerSelectionView;
			this.synchronizationContext = synchronizationContext;
			_message = readerSelectionView.FeedbackText;
			_status = (FeedbackStatus)readerSelectionView.FeedbackIcon;
			readerSelectionView.FeedbackTextChanged += ReaderSelectionView_FeedbackTextChanged;
			readerSelectionView.FeedbackIconChanged += ReaderSelectionView_FeedbackIconChanged;
		}

		public void Dispose()
		{
			var view = readerSelectionView;
			if (view == null)
			{
				return;
			}
			readerSelectionView = null;
			view.FeedbackTextChanged -= ReaderSelectionView_FeedbackTextChanged;
			view.FeedbackIconChanged -= ReaderSelectionView_FeedbackIconChanged;
		}
	}
}
