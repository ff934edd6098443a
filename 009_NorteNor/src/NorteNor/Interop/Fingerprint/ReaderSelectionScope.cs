/*
 * Relays a LansaTo.ReaderSelectionView's feedback text and icon into the Message and Status
 * properties, passing each update through synchronizationContext.InvokeAsync. ReaderSelected is
 * raised the same way. The change handlers do nothing once the view field is null.
 */
using System;
using System.ComponentModel;
using System.Threading;
using NorteNor.Interop.Core;

namespace NorteNor.Interop.Fingerprint
{
	internal partial class ReaderSelectionScope : IReaderSelectionScope
	{
		public FeedbackStatus Status { get { return _status; } private set { if (_status == value) { return; } _status = value; OnPropertyChanged(); } } FeedbackStatus _status;
		public string Message { get { return _message; } private set { if (_message == value) { return; } _message = value; OnPropertyChanged(); } } string _message;

		public event PropertyChangedEventHandler PropertyChanged = delegate { };
		public event EventHandler ReaderSelected = delegate { };

		private LansaTo.ReaderSelectionView readerSelectionView;
		private readonly SynchronizationContext synchronizationContext;

		private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		private void ReaderSelectionView_FeedbackTextChanged()
		{
			if (readerSelectionView == null)
			{
				return;
			}
			synchronizationContext.InvokeAsync(() => Message = readerSelectionView.FeedbackText);
		}

		private void ReaderSelectionView_FeedbackIconChanged()
		{
			if (readerSelectionView == null)
			{
				return;
			}

			synchronizationContext.InvokeAsync(() =>
			{
				var value = readerSelectionView.FeedbackIcon;
				// The raw icon value is cast straight to FeedbackStatus, and Status raises
				// PropertyChanged only when the new value differs.
				var result = (FeedbackStatus)value;
				Status = (FeedbackStatus)value;
				return result;
			});
		}

		/// <summary>
		/// Unlike the change handlers, this does not check the view field, so it raises
		/// ReaderSelected even after the view has been cleared.
		/// </summary>
		public void RaiseReaderSelected()
		{
			synchronizationContext.InvokeAsync(() => ReaderSelected(this, EventArgs.Empty));
		}
	}
}
