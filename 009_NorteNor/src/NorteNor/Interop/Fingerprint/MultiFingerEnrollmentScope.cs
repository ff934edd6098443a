/*
 * Mirrors a LansaTo.MultiFingerEnrollmentView's scan progress, quality, finger masks, feedback
 * text and preview bitmap into change-notifying properties, passing each update through
 * synchronizationContext.InvokeAsync. A null view field acts as the disposed state: the change
 * handlers return quietly, while the public methods throw ObjectDisposedException. Cancel and
 * RaiseCompleted coordinate through cancellationTaskSource. Once Cancel has created it and clicked
 * cancel on the view, RaiseCompleted completes that task instead of raising Completed.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using NorteNor.Interop.Core;

namespace NorteNor.Interop.Fingerprint
{
	internal partial class MultiFingerEnrollmentScope : IMultiFingerEnrollmentScope
	{
		public int ScanNumber { get { return _scanNumber; } private set { if (_scanNumber == value) { return; } _scanNumber = value; OnPropertyChanged(); } } int _scanNumber;
		/// <summary>
		/// The array is compared by reference, so each newly converted array raises PropertyChanged
		/// even when its contents are unchanged.
		/// </summary>
		public ScanQuality[] ScanQuality { get { return _scanQuality; } private set { if (_scanQuality == value) { return; } _scanQuality = value; OnPropertyChanged(); } } ScanQuality[] _scanQuality;
		public int ScanRange { get { return _scanRange; } private set { if (_scanRange == value) { return; } _scanRange = value; OnPropertyChanged(); } } int _scanRange;
		public FingerPositions CurrentFingers { get { return _currentFingers; } private set { if (_currentFingers == value) { return; } _currentFingers = value; OnPropertyChanged(); } } FingerPositions _currentFingers;
		public FingerPositions MaximumFingers { get { return _maximumFingers; } private set { if (_maximumFingers == value) { return; } _maximumFingers = value; OnPropertyChanged(); } } FingerPositions _maximumFingers;
		public string Message { get { return _message; } private set { if (_message == value) { return; } _message = value; OnPropertyChanged(); } } string _message;
		public IntPtr PreviewBitmapHandle { get { return _previewBitmapHandle; } private set { if (_previewBitmapHandle == value) { return; } _previewBitmapHandle = value; OnPropertyChanged(); } } IntPtr _previewBitmapHandle;

		public event PropertyChangedEventHandler PropertyChanged = delegate { };
		public event EventHandler Completed = delegate { };

		private LansaTo.MultiFingerEnrollmentView multiFingerEnrollmentView;
		private readonly SynchronizationContext synchronizationContext;
		/// <summary>
		/// Null until the first Cancel call; while it is set, completion goes to whoever awaits
		/// Cancel rather than to the Completed event.
		/// </summary>
		private TaskCompletionSource<int> cancellationTaskSource;

		private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// TrySetResult lets repeated completions pass without throwing, because only the first one
		/// sets the result.
		/// </summary>
		public void RaiseCompleted()
		{
			VerifyDisposed();
			if (cancellationTaskSource != null)
			{
				cancellationTaskSource.TrySetResult(0);
			}
			else
			{
				synchronizationContext.InvokeAsync(() => Completed(this, EventArgs.Empty));
			}
		}

		public async void ToogleFinger(FingerPositions fingerPosition)
		{
			using (DP.Trace.Hdr(this, "ToogleFinger"))
			{
				try
				{
					VerifyDisposed();
					// The finger position is handed to the view as its raw uint bit mask, and the
					// click runs on a worker thread.
					await Task.Run(()=>multiFingerEnrollmentView.FingerToggleClick((uint)fingerPosition));
				}
				catch (Exception oops)
				{
					DP.Trace.Error(oops);
					throw;
				}
			}
		}

		/// <summary>
		/// A second call while a cancel is pending awaits the same task instead of clicking cancel
		/// again. Either way, the returned task finishes only when RaiseCompleted sets the result.
		/// </summary>
		public async Task Cancel()
		{
			using (DP.Trace.Hdr(this, "Cancel"))
			{
				try
				{
					VerifyDisposed();
					if (cancellationTaskSource != null)
					{
						await cancellationTaskSource.Task;
						return;
					}
					cancellationTaskSource = new TaskCompletionSource<int>();
					multiFingerEnrollmentView.CancelClick();
					await cancellationTaskSource.Task;
				}
				catch (Exception oops)
				{
					DP.Trace.Error(oops);
					throw;
				}
			}
		}

		private void MultiFingerEnrollmentView_ScanRangeChanged()
		{
			if (multiFingerEnrollmentView == null)
			{
				return;
			}

			synchronizationContext.InvokeAsync(() => ScanRange = multiFingerEnrollmentView.ScanRange);
		}

		private void MultiFingerEnrollmentView_ScanNumberChanged()
		{
			if (multiFingerEnrollmentView == null)
			{
				return;
			}

			synchronizationContext.InvokeAsync(() => ScanNumber = multiFingerEnrollmentView.ScanNumber);
		}

		private void MultiFingerEnrollmentView_QualityChanged()
		{
			if (multiFingerEnrollmentView == null)
			{
				return;
			}
			synchronizationContext.InvokeAsync(() => this.ScanQuality = GetScanQuality(multiFingerEnrollmentView.Quality));
		}

		private void MultiFingerEnrollmentView_CurrentFingerMaskChanged()
		{
			if (multiFingerEnrollmentView == null)
			{
				return;
			}

			synchronizationContext.InvokeAsync(() =>
			{
				// The mask goes through uint into FingerPositions, so every bit is kept, including
				// bits with no named member.
				var value = (uint)multiFingerEnrollmentView.CurrentFingerMask;
				var result = (FingerPositions)value;
				CurrentFingers = (FingerPositions)value;
				return result;
			});
		}

		private void MultiFingerEnrollmentView_MaximumFingerMaskChanged()
		{
			if (multiFingerEnrollmentView == null)
			{
				return;
			}

			synchronizationContext.InvokeAsync(() =>
			{
				var value = (uint)multiFingerEnrollmentView.MaximumFingerMask;
				var result = (FingerPositions)value;
				MaximumFingers = (FingerPositions)value;
				return result;
			});
		}

		private void MultiFingerEnrollmentView_FeedbackTextChanged()
		{
			if (multiFingerEnrollmentView == null)
			{
				return;
			}

			synchronizationContext.InvokeAsync(() => Message = multiFingerEnrollmentView.FeedbackText);
		}

		private void MultiFingerEnrollmentView_PreviewBitmapHandleChanged()
		{
			if (multiFingerEnrollmentView == null)
			{
				return;
			}
			synchronizationContext.InvokeAsync(() => PreviewBitmapHandle = GetPreviewBitmapHandle(multiFingerEnrollmentView.PreviewBitmapHandle));
		}

		private void VerifyDisposed()
		{
			if (multiFingerEnrollmentView == null)
			{
				throw new ObjectDisposedException(null);
			}
		}

		/// <summary>
		/// The uint is cast to int before wrapping, so values above int.MaxValue become negative;
		/// for example, 0xFFFFFFFF gives an IntPtr of -1.
		/// </summary>
		private static IntPtr GetPreviewBitmapHandle(uint value)
		{
			return new IntPtr((int)value);
		}

		private static ScanQuality[] GetScanQuality(int[] quality)
		{
			if (quality == null)
			{
				// A null quality array becomes four default ScanQuality entries rather than null.
				return new ScanQuality[4];
			}

			return Array.ConvertAll(quality, value => (ScanQuality)value);
		}
	}
}
