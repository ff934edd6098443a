using System;
using NorteNor.Interop.Core;

namespace NorteNor.Interop.Fingerprint
{
	/// <summary>
	/// The other half of AuthenticationScope: activation wires the reader callbacks and starts the
	/// reader listening; deactivation stops it and unwires them.
	/// </summary>
	internal sealed partial class AuthenticationScope
	{
		public void Activate()
		{
			using (disposingHelper.GetReadScope())
			using (activationHelper.GetWriteScope())
			using (DP.Trace.Hdr(this, "Activate"))
			{
				try
				{
					this.ValidateNotDisposed(disposed);
					this.ValidateNotActivated(isActivated);
					fingerprintAuth.AuthenticationSucceeded += FingerprintAuth_AuthenticationSucceeded;
					fingerprintAuth.AuthenticationFailed += FingerprintAuth_AuthenticationFailed;
					fingerprintAuth.IsReaderConnectedChanged += FingerprintAuth_IsReaderConnectedChanged;
					fingerprintAuthView.FeedbackTextChanged += FingerprintAuthView_FeedbackTextChanged;
					fingerprintAuthView.StartListening();
					isActivated = true;
					IsConnected = fingerprintAuth.IsReaderConnected;
				}
				catch (Exception oops)
				{
					DP.Trace.Error(oops);
					throw;
				}
			}
		}

		public void Deactivate()
		{
			using (disposingHelper.GetReadScope())
			using (activationHelper.GetWriteScope())
			using (DP.Trace.Hdr(this, "Deactivate"))
			{
				try
				{
					this.ValidateNotDisposed(disposed);
					this.ValidateActivated(isActivated);
					fingerprintAuthView.StopListening();
					fingerprintAuth.AuthenticationSucceeded -= FingerprintAuth_AuthenticationSucceeded;
					fingerprintAuth.AuthenticationFailed -= FingerprintAuth_AuthenticationFailed;
					fingerprintAuth.IsReaderConnectedChanged -= FingerprintAuth_IsReaderConnectedChanged;
					fingerprintAuthView.FeedbackTextChanged -= FingerprintAuthView_FeedbackTextChanged;
					isActivated = false;
				}
				catch (Exception oops)
				{
					DP.Trace.Error(oops);
					throw;
				}
			}
		}
	}
}
