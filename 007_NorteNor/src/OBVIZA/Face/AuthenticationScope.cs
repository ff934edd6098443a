/*
 * Runs one asynchronous face match on a user operation's COM object and reports its outcome as
 * .NET events. Start registers a callback object and keeps the returned cookie. The native side
 * may call back on any thread, and each call is reposted to the synchronization context captured
 * in the constructor; there, code 0 ends the match and code 1 reports capture feedback. Completion
 * first stops the operation, then raises Error or, on success, records the verified face
 * credential and raises Completed. The callback field also serves as the running flag, so anything
 * that arrives after Stop or Dispose is dropped.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using NorteNor.Interop;
using NorteNor.Interop.Core;
using static NorteNor.PInvoke.WinBio;
using RenvaRa;

namespace NorteNor.OBVIZA.Face
{
    internal partial class AuthenticationScope : IAuthenticationScope
    {
        private readonly IAuthOperation2 authOperation;

        /// <summary>
        /// Captured at construction, and every event is raised through it, so handlers run on the
        /// creating thread's context, such as the UI thread.
        /// </summary>
        private readonly SynchronizationContext synchronizationContext;

        /// <summary>
        /// A non-null callback or a non-zero cookie means a match is running; Stop resets both
        /// together.
        /// </summary>
        private ITokenDataAsyncCallback callback;
        private uint callbackCookie;
        private bool disposed;

        public AuthenticationScope(IUserOperationCore userOperation)
        {
            synchronizationContext = SynchronizationContext.Current;

            this.userOperation = userOperation;

            authOperation = (IAuthOperation2) userOperation.ComOperation;
        }

        public void Start()
        {
            using (DP.Trace.Hdr(this))
            {
                ValidationExtensions.ValidateNotDisposed(this, disposed);

                // Only one match per scope at a time, so a second Start before Stop throws.
                if (callback != null || callbackCookie != 0)
                {
                    throw new InvalidOperationException("Authentication process has been started already.");
                }

                try
                {
                    var inData = default(byte);
                    callback = new AuthOperationAsyncCallback(OnCallback);
                    // The cookie returned here identifies the operation for DestroyAsyncOperation
                    // in Stop.
                    authOperation.MatchTokenAsyncEx(
                        16,
                        1,
                        ref inData,
                        callback,
                        null,
                        out callbackCookie);
                }
                catch (Exception e)
                {
                    DP.Trace.Error(e);

                    throw;
                }
            }
        }

        public void Stop()
        {
            using (DP.Trace.Hdr(this))
            {
                ValidationExtensions.ValidateNotDisposed(this, disposed);

                // The native operation is destroyed only if one was started, so repeated calls do
                // nothing beyond clearing the fields.
                if (callbackCookie != 0)
                {
                    authOperation.DestroyAsyncOperation(callbackCookie);
                }

                callbackCookie = 0;
                callback = null;
            }
        }

        public event EventHandler Completed;

        public event EventHandler<AcquisitionEventArgs> Progress;

        public event EventHandler<ErrorEventArgs> Error;

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            // Stop runs before disposed is set, so its not-disposed check still passes. disposed
            // is set even when Stop throws, and a second Dispose returns at once.
            try
            {
                Stop();
            }
            finally
            {
                disposed = true;
            }
        }

        private void OnCallback(int code, int hResult)
        {
            // Drops callbacks that arrive after Stop has cleared the field.
            if (callback == null)
            {
                return;
            }

            // Reposts to the captured context, so state changes and events never run on the native
            // callback thread.
            synchronizationContext.Post(
                p => { OnCallbackThreadSafe(code, hResult); },
                null);
        }

        private void OnCallbackThreadSafe(int code, int hResult)
        {
            // Checked again because Stop can run between the Post and this dispatch.
            if (callback == null)
            {
                return;
            }

            using (DP.Trace.Hdr(this))
            {
                DP.Trace.Message($"code: {code}; hResult: {hResult}");

                // Codes other than 0 and 1 are only traced.
                switch (code)
                {
                    case 0:
                        OnCompleted(hResult);
                        break;

                    case 1:
                        // For progress, the second value is a reject detail rather than an
                        // HRESULT, and it is cast straight to the enum the view model switches on.
                        Progress?.Invoke(this,
                            new AcquisitionEventArgs((WINBIO_REJECT_DETAIL) hResult));
                        break;
                }
            }
        }

        private void OnCompleted(int hResult)
        {
            using (DP.Trace.Hdr(this))
            {
                // Stops first, so the cookie is released and late callbacks are ignored before any
                // handler runs.
                Stop();

                if (hResult != 0)
                {
                    Error?.Invoke(this, new ErrorEventArgs(ProcessError(hResult)));

                    return;
                }

                // The verified-credential change is raised before Completed handlers run.
                userOperation.RaiseVerifiedCredentialsChanged(CredentialTypes.FaceToken);

                Completed?.Invoke(this, EventArgs.Empty);
            }
        }

        private static Exception ProcessError(int hResult)
        {
            // The no-match code becomes AuthenticationFailedException, which the view model tests
            // for to show its own failure text.
            if (hResult == unchecked((int) 0x80098005))
            {
                return new AuthenticationFailedException();
            }

            // Any other HRESULT becomes the framework's standard exception; IntPtr(-1) makes it
            // ignore any IErrorInfo left on the thread.
            return Marshal.GetExceptionForHR(hResult, new IntPtr(-1));
        }

        /// <summary>
        /// Exposed to COM so the native operation can call both callback interfaces. Each overload
        /// funnels into one Action as (code, result).
        /// </summary>
        [ComVisible(true)]
        [Guid("AA3C30C5-0F5E-402E-BB3C-D230FD1C09F0")]
        public class AuthOperationAsyncCallback : ITokenDataAsyncCallback, ITokenProgressAsyncCallback
        {
            private readonly Action<int, int> callback;

            public AuthOperationAsyncCallback(Action<int, int> callback)
            {
                this.callback = callback;
            }

            /// <summary>
            /// The completion callback is always reported as code 0 with the final result, and its
            /// output data is ignored.
            /// </summary>
            public void Invoke(int Result, uint OutSize, ref byte OutData, object pState)
            {
                callback(0, Result);
            }

            /// <summary>
            /// The progress callback passes the native progress code through unchanged, with the
            /// reject detail in Result.
            /// </summary>
            public void Invoke(int ProgressCode, int Result, uint OutSize, ref byte OutData, object pState)
            {
                callback(ProgressCode, Result);
            }
        }
    }
}
