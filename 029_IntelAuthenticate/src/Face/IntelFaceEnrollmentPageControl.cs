/*
 * Runs one enrollment action for the face factor on behalf of the current Windows user and hands
 * the result to the result page. ExecuteAction gets an IIaAccessor and builds a UiContext in
 * unmanaged memory that holds the main window handle. It then calls the native enroll, unenroll or
 * check function and turns the returned code into a ControlResponse through EnrollResultManager or
 * UnenrollResultManager. Those managers also set or clear the enrolled mark for the face
 * credential through the application context. Exceptions become failed responses, so the result
 * page is still updated when the native side throws.
 */
using System;
using System.Security.Principal;
using System.Windows;
using Intel.Authenticate.Face.ExternalCalls;
using Intel.Authenticate.Face.Helpers;

using NorteNor.OBVIZA;
using System.Runtime.InteropServices;
using Intel.Authenticate.Properties;
using Settings = Intel.Authenticate.Face.Properties.Settings;

namespace Intel.Authenticate.Face
{
    public class IntelFaceEnrollmentPageControl : IPageControl
    {
        private readonly IResultPage _windowEnrollmentPage;
        private IIaAccessor _interopHelper;
        private IApplicationContext _applicationContext;
        /// <summary>
        /// Parent window handle for the native UI; stays zero when no WPF application or main
        /// window exists at the moment the control is built.
        /// </summary>
        private readonly IntPtr _hwnd;

        public IntelFaceEnrollmentPageControl(IResultPage windowEnrollmentPage,  IApplicationContext applicationContext)
        {
            _hwnd = IntPtr.Zero;

            if (Application.Current != null && Application.Current.MainWindow != null)
            {
                _hwnd = new System.Windows.Interop.WindowInteropHelper(Application.Current.MainWindow).Handle;
            }

            _windowEnrollmentPage = windowEnrollmentPage;
            _applicationContext = applicationContext;
        }

        /// <summary>
        /// Returns the accessor given to SetIaAccessor if there is one; otherwise a new
        /// InteropHelper, which loads the native library in its constructor.
        /// </summary>
        public IIaAccessor GetIaAccessor()
        {
            if (_interopHelper != null)
            {
                return _interopHelper;
            }
            return new InteropHelper();
        }

        /// <summary>
        /// Lets a caller supply the accessor that ExecuteAction uses in place of a newly built
        /// InteropHelper.
        /// </summary>
        public void SetIaAccessor(IIaAccessor iaAccessor)
        {
            _interopHelper = iaAccessor;
        }

        /// <summary>
        /// The view model calls this from Task.Run, so UpdatePage is also called on that worker
        /// thread.
        /// </summary>
        public void ExecuteAction(IaAction action)
        {
            ControlResponse cr = null;
            // The user's SID string is the user identifier passed to each native call.
            var sid = WindowsIdentity.GetCurrent().User;

            if (sid != null)
            {
                var userKey = sid.ToString();

                IntPtr pUiContext = IntPtr.Zero;

                try
                {
                    // When the block ends, InteropHelper.Dispose unloads the native library and
                    // throws MfaApiFailure if unloading fails; the catch below turns that into the
                    // response.
                    using (var iaAccessor = GetIaAccessor())
                    {
                        var authEngine = new RenvaRa.AuthEngine();

                        // Version 1 and the parent window are the only fields set; Ctx and CtxSize
                        // stay zero.
                        var uiContext = new InteropHelper.UiContext
                        {
                            Version = 1,
                            HwndParent = _hwnd
                        };
                        
                        // alloc memory for UiContext
                        // NOTE: Mallocto allocate the required memory. If you do not allocate
                        // the memory and just send the class Content, the call will crash.
                        pUiContext = Marshal.AllocHGlobal(Marshal.SizeOf(uiContext));
                        // Copy the Content structure into the memory allocated
                        Marshal.StructureToPtr(uiContext, pUiContext, false);

                        uint result = 0;

                        switch (action)
                        {
                            case IaAction.Enroll:
                                // InteropHelper returns SystemError without calling the native
                                // function when this handle is zero.
                                result = iaAccessor.EnrollFactorEx((IntPtr)authEngine.RawMfaHandle, Settings.Default.FactorName,
                                    userKey, 0, null, 0, pUiContext);
                                cr = EnrollResultManager(result, action);
                                break;
                            case IaAction.UnEnroll:
                                result = iaAccessor.AuthenticatedUnenrollFactorEx((IntPtr)authEngine.RawMfaHandle, Settings.Default.FactorName,
                                    userKey, pUiContext);
                                cr = UnenrollResultManager(result, action);
                                break;
                            case IaAction.Check:
                                // Check passes no data buffer and a size of zero; its code goes
                                // through EnrollResultManager, so a check that returns 0 also sets
                                // the enrolled mark.
                                result = iaAccessor.CheckFactorEnrollmentEx((IntPtr)authEngine.RawMfaHandle, Settings.Default.FactorName,
                                    userKey, null, 0);
                                cr = EnrollResultManager(result, action);
                                break;
                            default:
                                break;
                        }
                    }
                }

                catch (MfaApiFailure ex)
                {
                    // Keeps the code carried by the exception, such as a failed InitializeMfa
                    // result, so the page shows that error and not a generic one.
                    cr = new ControlResponse(ex.ErrorCode, action, ex.Message);
                }
                catch (Exception ex)
                {  // // every exception thrown in Execute function must be hadled into _pageControl
                   // // if we want our Execute to have some effect on UI
                    cr = new ControlResponse(MfaReturnValue.SystemError, action, ex.Message);
                }
                finally
                {
                    // must be freed in all cases
                    Marshal.FreeHGlobal(pUiContext);
                }

            }

            // Reached after a normal result and after every caught exception; cr is what the
            // result page displays.
            _windowEnrollmentPage.UpdatePage(cr);
        }

        /// <summary>
        /// Sets or clears the face credential's enrolled mark; does nothing when no application
        /// context was given.
        /// </summary>
        private void SetGreenCheck(bool checkedFlag)
        {
            if (_applicationContext != null)
            {
                ((NorteNor.Interop.IIntelUserOperation)_applicationContext.UserOperation)
                    .SetCredentialEnrollmentState(NorteNor.Interop.CredentialTypes.Face, checkedFlag);
            }
           
        }

        /// <summary>
        /// Maps a code from enroll or check to a message; only 0 sets the enrolled mark and every
        /// other code clears it. For example, a check returning 1 (SFalse) falls to the default
        /// branch, gets the SFalse description in its message, and clears the mark.
        /// </summary>
        internal ControlResponse EnrollResultManager(uint result, IaAction action)
        {
            var cr = new ControlResponse();
            var checkedFlag = false; 
            cr.IaReturnCode = (MfaReturnValue)result;
            cr.Action = action;
            
            switch (result)
            {
                case (uint) 0:
                {
                    cr.Message = Intel.Authenticate.Properties.Resources.FaceEnrollmentPage_Enrollment_SuccesfullyEnrolled;
                    checkedFlag = true;
                    break;
                }

                case (uint) MfaReturnValue.AlreadyEnrolledError:
                {
                    cr.Message = Intel.Authenticate.Properties.Resources.FaceEnrollmentPage_Enrollment_AlreadyEnrolled;
                    break;
                }

                case (uint) MfaReturnValue.EnrollmentError:
                {
                    cr.Message = Intel.Authenticate.Properties.Resources.FaceEnrollmentPage_Enrollment_EnrollmentError;
                    break;
                }

                case (uint) MfaReturnValue.InvalidParameterError:
                {
                    cr.Message = Intel.Authenticate.Properties.Resources.FaceEnrollmentPage_Enrollment_InvalidParameterError;
                    break;
                }

                // Description throws ArgumentOutOfRangeException for a code with no enum member;
                // ExecuteAction turns that into a SystemError response, and the mark is left
                // unchanged.
                default:
                {
                    cr.Message = string.Format(Resources.FaceEnrollmentPage_Enrollment_DefaultError, 
                        ((MfaReturnValue)result).Description());
                    break;
                }
            }

            SetGreenCheck(checkedFlag);
            return cr;
        }

        /// <summary>
        /// Maps an unenroll code to a message; the mark starts set and only 0 clears it, so a
        /// failed or canceled unenroll leaves the credential marked as enrolled.
        /// </summary>
        internal ControlResponse UnenrollResultManager(uint result, IaAction action)
        {
            var cr = new ControlResponse();
            var checkedFlag = true;
            cr.IaReturnCode = (MfaReturnValue)result;
            cr.Action = action;

            switch (result)
            {
                case (uint) 0:
                {
                    cr.Message = Resources.FaceEnrollmentPage_Enrollment_SuccesfullyUnenrolled;
                    checkedFlag = false;
                    break;
                }

                // SystemError from unenroll is shown as the locked-out message, not as a generic
                // system error.
                case (uint) MfaReturnValue.SystemError:
                {
                    cr.Message = Resources.FaceEnrollmentPage_Unenrollment_LockedOut;
                    break;
                }

                case (uint) MfaReturnValue.AlreadyEnrolledError:
                {
                    cr.Message = Resources.FaceEnrollmentPage_Enrollment_AlreadyEnrolled;
                    break;
                }

                case (uint) MfaReturnValue.EnrollmentError:
                {
                    cr.Message = Resources.FaceEnrollmentPage_Unenrollment_Canceled;
                    break;
                }

                // A failed authentication during unenroll gets the same canceled text as
                // EnrollmentError.
                case (uint) MfaReturnValue.AuthenticationError:
                {
                    cr.Message = Resources.FaceEnrollmentPage_Unenrollment_Canceled;
                    break;
                }

                // The format receives both the raw code and its description; for example,
                // 0xA0000041 gives the number and the NotEnrolledError text.
                default:
                {
                    cr.Message = string.Format(Resources.FaceEnrollmentPage_Unenrollment_DefaultError, result, 
                        ((MfaReturnValue)result).Description());
                    break;
                }
            }

            SetGreenCheck(checkedFlag);
            return cr;
        }
    }
}
