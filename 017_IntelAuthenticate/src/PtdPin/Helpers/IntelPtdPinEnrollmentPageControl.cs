/*
 * Performs the enrollment actions for the current Windows user against the native MFA library and
 * maps each status code to a ControlResponse for the page. The page view model calls ExecuteAction
 * with Enroll, UnEnroll or Check. ExecuteAction gets an accessor, builds an unmanaged UI context
 * holding the main window handle, calls the matching native function and hands the translated
 * result back through IResultPage.UpdatePage. Along the way, the result managers also set the
 * credential's enrollment check mark in the application context.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows;
using System.Windows.Interop;
using NorteNor.OBVIZA;
using NorteNor.Interop;
using RenvaRa;
using Intel.Authenticate.PtdPin.ExternalCalls;
using Intel.Authenticate.PtdPin.Helpers;

namespace Intel.Authenticate.PtdPin.Helpers
{
    /// <summary>
    /// Wraps the native factor calls; each one returns the raw uint status code that the result
    /// managers interpret. It is disposable because each action scopes it in a using block.
    /// </summary>
    public interface IIaAccessor : IDisposable
    {
        uint EnrollFactorEx(IntPtr hSession, string factorName, string userSID, uint uiMode, byte[] data, int dataSize, IntPtr ctx);
        uint AuthenticatedUnenrollFactorEx(IntPtr hSession, string factorName, string userSID, IntPtr ctx);
        uint CheckFactorEnrollmentEx(IntPtr hSession, string factorName, string userSID, byte[] data, int dataSize);
    }

    /// <summary>
    /// Locates the MFA library path, loads it into the process and unloads it again.
    /// </summary>
    public interface IIaDllFinder
    {
        string GetDllPath();
        IntPtr LoadLibrary(string mfaLibraryPath);
        bool UnloadLibrary(IntPtr mfaDllPtr);
    }
}

namespace Intel.Authenticate.PtdPin
{
    /// <summary>
    /// This class handle the interaction with MFA dll both by using the ViewModel and sending info back to the View via the WindowEnrollmentPage, the ViewModel may call the interface to execute a desired action
    /// </summary>
    public class IntelPtdPinEnrollmentPageControl : IPageControl
    {
        private readonly IResultPage _windowEnrollmentPage;
        private IIaAccessor _interopHelper;
        private IApplicationContext _applicationContext;
        private readonly IntPtr _hwnd;

        /// <summary>
        /// The main window handle is read once, here. If there is no application or main window, or
        /// that window has no handle yet, it stays IntPtr.Zero and every later context carries a
        /// zero parent.
        /// </summary>
        public IntelPtdPinEnrollmentPageControl(IResultPage windowEnrollmentPage, IApplicationContext applicationContext)
        {
            IntPtr hwnd = IntPtr.Zero;
            if (Application.Current != null && Application.Current.MainWindow != null)
            {
                hwnd = new WindowInteropHelper(Application.Current.MainWindow).Handle;
            }
            _hwnd = hwnd;
            _windowEnrollmentPage = windowEnrollmentPage;
            _applicationContext = applicationContext;
        }
        /// <summary>
        /// Returns the injected accessor if SetIaAccessor supplied one; otherwise each call creates
        /// a new InteropHelper.
        /// </summary>
        public IIaAccessor GetIaAccessor()
        {
            if (_interopHelper != null)
            {
                return _interopHelper;
            }
            //If any other objects are required by IaInteractions they could be created here and passed in
            return new InteropHelper();
        }

        public void SetIaAccessor(IIaAccessor iaAccessor)
        {
            _interopHelper = iaAccessor;
        }

        /// <summary>
        /// Does nothing native when the current identity has no user SID. Otherwise it allocates
        /// the context, dispatches on the action and turns the outcome or any exception into a
        /// response. The response is then passed to the page.
        /// </summary>
        public void ExecuteAction(IaAction action)
        {
            ControlResponse response = null;

            var currentUser = WindowsIdentity.GetCurrent()?.User;

            if (currentUser != null)
            {
                var userSid = currentUser.ToString();
                IntPtr ptrCtx = IntPtr.Zero;
                try
                {
                    using (var accessor = GetIaAccessor())
                    {
                        var authEngine = new AuthEngine();

                        // Only HwndParent is set; the other UiContext fields keep their default
                        // values.
                        InteropHelper.UiContext ctx = new InteropHelper.UiContext()
                        {
                            HwndParent = _hwnd
                        };

                        ptrCtx = Marshal.AllocHGlobal(Marshal.SizeOf<InteropHelper.UiContext>(ctx));
                        Marshal.StructureToPtr(ctx, ptrCtx, false);


                        uint result = 0;
                        // Check goes through EnrollResultManager as well, so a check that returns
                        // 0 also sets the check mark.
                        switch (action)
                        {
                            case IaAction.Enroll:
                                result = accessor.EnrollFactorEx((IntPtr)authEngine.RawMfaHandle, Settings.Default.FactorName,
                                    userSid, 0, null, 0, ptrCtx);
                                response = EnrollResultManager(result, action);
                                break;
                            case IaAction.UnEnroll:
                                result = accessor.AuthenticatedUnenrollFactorEx((IntPtr)authEngine.RawMfaHandle, Settings.Default.FactorName,
                                    userSid, ptrCtx);
                                response = UnenrollResultManager(result, action);
                                break;
                            case IaAction.Check:
                                result = accessor.CheckFactorEnrollmentEx((IntPtr)authEngine.RawMfaHandle, Settings.Default.FactorName, userSid,
                                    null, 0);
                                response = EnrollResultManager(result, action);
                                break;
                        }
                    }
                }
                catch (MfaApiFailure e)
                {
                    // MfaApiFailure keeps its own error code; any other exception is reported as
                    // SystemError, with the exception message as the page text.
                    response = new ControlResponse(e.ErrorCode, action, e.Message);
                }
                catch (Exception e)
                {
                    response = new ControlResponse(MfaReturnValue.SystemError, action, e.Message);
                }
                finally
                {
                    // Runs on both success and failure. If the allocation was never reached,
                    // ptrCtx is still IntPtr.Zero.
                    Marshal.FreeHGlobal(ptrCtx);
                }
            }

            _windowEnrollmentPage.UpdatePage(response);
        }

        /// <summary>
        /// The check mark is updated only when an application context was supplied; the user
        /// operation is assumed to implement IIntelUserOperation.
        /// </summary>
        private void SetGreenCheck(bool checkedFlag)
        {
            if (_applicationContext != null)
            {
                ((IIntelUserOperation)_applicationContext.UserOperation).SetCredentialEnrollmentState(CredentialTypes.Intel, checkedFlag);
            }
        }

        /// <summary>
        /// Casts the raw code to MfaReturnValue for the response and picks a message by code. Only
        /// 0 turns the check mark on. For example, result 0 gives the enrolled text and a check
        /// mark of true, while 2684354615 gives the already-enrolled text and false.
        /// </summary>
        internal ControlResponse EnrollResultManager(uint result, IaAction action)
        {
            var response = new ControlResponse();
            var greenCheck = false;
            response.IaReturnCode = (MfaReturnValue) result;
            response.Action = action;
            switch (result)
            {
                case 0:
                    // Status : Success
                    response.Message = Resources.PtdPinEnrollmentPage_Enrollment_SuccesfullyEnrolled;
                    greenCheck = true;
                    break;
                case 2684354615:
                    // Status : Error already enrolled
                    response.Message = Resources.PtdPinEnrollmentPage_Enrollment_AlreadyEnrolled;
                    break;
                case 2684354616:
                    // Status : Error canceled
                    response.Message = Resources.PtdPinEnrollmentPage_Enrollment_EnrollmentError;
                    break;
                case 2684354613:
                    // Status : Error invalid param : consider no internet connection scenario
                    response.Message = Resources.PtdPinEnrollmentPage_Enrollment_InvalidParameterError;
                    break;
                // For an unlisted code, the message format receives the raw number as argument 0
                // and the enum's Description() as argument 1.
                default:
                    response.Message = string.Format(Resources.PtdPinEnrollmentPage_Enrollment_DefaultError, result,
                        ((MfaReturnValue) result).Description());
                    break;
            }

            SetGreenCheck(greenCheck);

            return response;
        }

        /// <summary>
        /// Works like EnrollResultManager but with the check mark starting at true. Only 0 clears
        /// it, so every failure or cancel leaves the credential marked as enrolled.
        /// </summary>
        internal ControlResponse UnenrollResultManager(uint result, IaAction action)
        {
            var response = new ControlResponse();
            var greenCheck = true;
            response.IaReturnCode = (MfaReturnValue) result;
            response.Action = action;
            switch (result)
            {
                case 0:
                    // Status : Success
                    response.Message = Resources.PtdPinEnrollmentPage_Enrollment_SuccesfullyUnenrolled;
                    greenCheck = false;
                    break;
                case 2684354609:
                    // Status : Error dialog closed by x button, system input message, etc..
                    response.Message = Resources.PtdPinEnrollmentPage_Unenrollment_LockedOut;
                    break;
                case 2684354615:
                    // Status : Error already enrolled
                    response.Message = Resources.PtdPinEnrollmentPage_Enrollment_AlreadyEnrolled;
                    break;
                case 2684354616:
                    // tap cancel button
                    response.Message = Resources.PtdPinEnrollmentPage_Unenrollment_Canceled;
                    break;
                case 2684354641:
                    // fingerprint cancel button
                    response.Message = Resources.PtdPinEnrollmentPage_Unenrollment_Canceled;
                    break;
                default:
                    response.Message = string.Format(Resources.PtdPinEnrollmentPage_Unenrollment_DefaultError, result,
                        ((MfaReturnValue) result).Description());
                    break;
            }

            SetGreenCheck(greenCheck);

            return response;
        }
    }
}
