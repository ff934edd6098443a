/******************************************************************************
 * File   : CPTStrings.cs
 **/
using System;
using System.Collections.Generic;
using System.Text;
using System.Resources;
using System.Reflection;
using System.Threading;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace AlleLio.PTStrings
{
    //
    // Constants used to identify strings that are available on all Protect Tools products.
    //
    public enum enCommonStrings
    {
        /// <summary>
        /// The member names are the lookup keys: _T and TEXT pass the name itself to GetString, so
        /// a name must match its resource key exactly in spelling and case, and renaming one makes
        /// its lookup return the not-found text. The numeric values, counted implicitly from zero
        /// here, take no part in any lookup in this file.
        /// </summary>
        IDS_OS_DOMAIN_DISPLAY_NAME,
        IDS_OS_DOMAIN_DESCRIPTION,
        IDS_OS_DOMAIN_FAILED,
        IDS_BIOS_DOMAIN_DISPLAY_NAME,
        IDS_BIOS_DOMAIN_DESCRIPTION,
        IDS_BIOS_DOMAIN_FAILED,
        IDS_FVE_DOMAIN_DISPLAY_NAME,
        IDS_FVE_DOMAIN_DESCRIPTION,
        IDS_FVE_DOMAIN_INFO,
        IDS_FVE_DOMAIN_FAILED,
        IDS_PASSWORD_TOKEN_NAME,
        IDS_PASSWORD_TOKEN_FAILED,
        IDS_FINGERPRINT_TOKEN_NAME,
        IDS_FINGERPRINT_TOKEN_FAILED,
        IDS_JAVACARD_TOKEN_NAME,
        IDS_JAVACARD_TOKEN_FAILED,
        IDS_PTW_HELP,
        IDS_PTW_RESTORE_DEFAULTS,
        IDS_PTW_BACK,
        IDS_PTW_NEXT,
        IDS_PTW_CANCEL,
        IDS_PTW_COMMIT,
        IDS_PTW_DONE,
        IDS_PTW_ADMIN_MUST_RUN_WIZ_FIRST,
        IDS_PTW_WELC_TITLE,
        IDS_PTW_WELC_DESC1,
        IDS_PTW_WELC_PLAY_VIDEO,
        IDS_PTW_WELC_WATCH_VIDEO,
        IDS_PTW_LVL_TITLE ,
        IDS_PTW_LVL_DESC1,
        IDS_PTW_LVL_SECURITY_LEVEL,
        IDS_PTW_LVL_ADVISORY,
        IDS_PTW_PSW_TITLE,
        IDS_PTW_PSW_PASSWORD_DESC1,
        IDS_PTW_PSW_NEW_PASSWORD_DESC1,
        IDS_PTW_PSW_CURRENT_PASSWORD,
        IDS_PTW_PSW_NEW_PASSWORD,
        IDS_PTW_PSW_ENTER_PASSWORD,
        IDS_PTW_PSW_CONFIRM_PASSWORD,
        IDS_PTW_PSW_INVALID_NEW_PASSWORD,
        IDS_PTW_PSW_INVALID_EXISTING_PASSWORD,
        IDS_PTW_PSW_WRONG_PASSWORD,
        IDS_PTW_MTH_TITLE,
        IDS_PTW_MTH_ADMIN_HDR,
        IDS_PTW_MTH_USER_HDR,
        IDS_PTW_MTH_STEP1,
        IDS_PTW_MTH_STEP1_TEXT,
        IDS_PTW_MTH_STEP2,
        IDS_PTW_MTH_STEP2_TEXT,
        IDS_PTW_MTH_MORE_SECURE_TEXT,
        IDS_PTW_MTH_LOCKOUT_WARNING,
        IDS_PTW_SUM_TITLE,
        IDS_PTW_SUM_OFF_TITLE,
        IDS_PTW_SUM_DESC1,
        IDS_PTW_SUM_OFF_DESC1,
        IDS_PTW_SUM_LEVELS_HEADER,
        IDS_PTW_SUM_METHODS_OR_HEADER,
        IDS_PTW_SUM_METHODS_AND_HEADER,
        IDS_PTW_SUM_ENABLE,
        IDS_PTW_SUM_CONFIRM,
        IDS_PTW_PROG_TITLE,
        IDS_PTW_CMP_SUCCESS_TITLE,
        IDS_PTW_CMP_FAILURE_TITLE,
        IDS_PTW_CMP_OFF_TITLE,
        IDS_PTW_CMP_SUCCESS_DESC1,
        IDS_PTW_CMP_FAILURE_DESC1,
        IDS_PTW_CMP_OFF_DESC1,
        IDS_PTW_CMP_REBOOT_PROMPT,
        IDS_LANG_DIR,
        IDS_PTW_PROG_CONFIGURING_TOKENS,
        IDS_PTW_PROG_ENABLING_BIOS,
        IDS_PTW_PROG_ENABLING_FVE,
        IDS_PTW_PROG_ENABLING_OS,
        IDS_FINGERPRINT,
        IDS_JAVACARD,
        IDS_PASSWORD,
        IDS_PTU_CAPTION_REMOVE,
        IDS_PTU_CURRENT_POLICY,
        IDS_PTU_ERROR_BLANK_PASSWORD_INVALID,
        IDS_PTU_ERROR_CAPTION,
        IDS_PTU_ERROR_CAPTION_CANNOT_MANAGE_USERS,
        IDS_PTU_ERROR_COULD_NOT_ADD_USER,
        IDS_PTU_ERROR_DATA_CORRUPTED_RESTART,
        IDS_PTU_ERROR_EMPTY_DOCUMENT,
        IDS_PTU_ERROR_INVALID_MULTIFACTOR_RULE,
        IDS_PTU_ERROR_PTUSERS_NOT_SUPPORTED,
        IDS_PTU_ERROR_REMOVE_NO_USER_SELECTED,
        IDS_PTU_ERROR_USER_ALREADY_EXISTS,
        IDS_PTU_ERROR_USER_CANNOT_BE_GUEST,
        IDS_PTU_ERROR_USER_MUST_BE_ADMIN,
        IDS_PTU_ERROR_USER_MUST_BE_PT_ADMIN,
        IDS_PTU_ERROR_USER_NOT_FOUND_RESTART,
        IDS_PTU_ERROR_USER_NOT_REMOVED,
        IDS_PTU_ERROR_VALIDATE_PASSWORD,
        IDS_PTU_QUESTION_REMOVE,
        IDS_PTU_REQUIREALL,
        IDS_PTU_REQUIREANY,
        IDS_PTU_TOOLTIP_DESELECT,
        IDS_PTU_TOOLTIP_SELECT,
        IDS_PTU_BUTTONADD,
        IDS_PTU_BUTTONCLOSE,
        IDS_PTU_BUTTONREMOVE,
        IDS_PTU_HEADERADMINS,
        IDS_PTU_HEADERUSERS,
        IDS_BTNAPPLY,
        IDS_BTNHELP,
        IDS_FORGOT_DESCRIPTION,
        IDS_FORGOT_NAME,
        IDS_LOST_DESCRIPTION,
        IDS_LOST_NAME,
        IDS_NOCHANGE_DESCRIPTION,
        IDS_NOCHANGE_NAME,
        IDS_PTW_PROG_ACTIVATING_BIOS,
        IDS_PTW_PROG_ACTIVATING_FVE,
        IDS_PTW_PROG_ACTIVATING_OS,
        IDS_PTU_USER_NULL_REFERENCE,
        IDS_ERROR_EXCEPTION,
        IDS_ERROR_UNKNOWN_ERROR,
        IDS_BIOS_ADVISORY,
        IDS_BIOS_CONFIRM_LABEL,
        IDS_BIOS_PWD_LABEL,
        IDS_BIOS_TITLE_MUST_CREATE_PWD,
        IDS_BIOS_PWD_CONFIRM_LABEL,
        IDS_BIOS_PASSWORDS_DO_NOT_MATCH,
        IDS_BIOS_TITLE_ALREADY_HAVE_PWD,
        IDS_PTW_CMP_LOCKOUT_ADVISORY,
        IDS_PTU_ERROR_SYSTEM_POLICY_UNAVAILABLE,
        IDS_PTU_ERROR_HPM_BAD_DATA,
        IDS_BTNNO,
        IDS_BTNYES,
        IDS_PTSV_AUTHORIZE_UNSIGNED,
        IDS_PTSV_FILENAME_PREFIX,
        IDS_PTSV_QUESTION_AUTHORIZE_UNSIGNED,
        IDS_PTSV_UNSIGNED_EXECUTABLES,
        IDS_UNSIGNEDFILES_CANT_LOAD,
        IDS_PTU_HEADERDOMAIN,
        IDS_PTU_HEADERMANAGEUSERS,
        IDS_PTU_HEADERUSERNAME,
        IDS_PASSWORD_SHORT,
        IDS_PTU_ADDUSER_TEXT,
        IDS_BTNOK,
        IDS_HOST_GETTING_STARTED_TITLE,
        IDS_PTU_ADD_BUTTON_ADD_USER,
        IDS_PTU_ADD_BUTTON_MAX_USERS,
        IDS_PTU_REMOVE_BUTTON_NO_USERS,
        IDS_PTU_REMOVE_BUTTON_SELECT_USER_TO_REMOVE,
        IDS_UNEXPECTED_ERROR,
        IDS_PTU_ERROR_USER_NOT_FOUND,
        IDS_PTU_PLEASE_WAIT,
        IDS_PTU_ERROR_USER_NOT_REMOVED_DOMAIN_DEACTIVATING,
        IDS_HDRWELCOME,
        IDS_PTW_PSW_ERR_SETTING_PWD,
        IDS_PTW_PSW_BLANK,
        IDS_PTW_PSW_INVALID_FOR_WINDOWS,
        IDS_PTW_SUM_DESC1_LIMITED,
        IDS_PTW_SUM_TITLE_LIMITED,
        IDS_BIOS_PWD_POLICY,
        IDS_BIOS_PWD_POLICY_LOWERCASE,
        IDS_BIOS_PWD_POLICY_NO_SPACES,
        IDS_BIOS_PWD_POLICY_NUM_CHARACTERS,
        IDS_BIOS_PWD_POLICY_NUMBER,
        IDS_BIOS_PWD_POLICY_SYMBOL,
        IDS_BIOS_PWD_POLICY_UPPERCASE,
        IDS_FVE_EMPTY_DRIVE,
        IDS_PTW_LVL_NO_CM_ADVISORY,
        IDS_PTW_WELC_LOADING,
        IDS_PTW_LVL_ACTIVATION_IN_PROGRESS,
        IDS_PTW_LVL_DEACTIVATION_IN_PROGRESS,
        IDS_PTW_LVL_DEACTIVATION_IN_PROGRESS_LONG,
        IDS_PTHST_NAME,
/*
** New products and versions should only modify these IDS2_ strings.
** Do not alter the IDS_ strings above.
*/
        IDS2_PTU_QUESTION_REMOVE,
        IDS2_SHOW_ICON,
        IDS2_PTW_ADMIN_MUST_RUN_WIZ_FIRST,
        IDS2_PTU_BIOS_USER,
        IDS2_PTU_NOT_BIOS_USER,
        IDS2_PTW_LVL_NO_CM_ADVISORY,
        IDS2_PTW_MTH_MORE_SECURE_TEXT,
        IDS2_PTW_MTH_STEP2_TEXT,
        IDS2_PTW_SUM_DESC1,
        IDS2_PTW_SUM_DESC1_LIMITED,
        IDS2_PTW_WELC_DESC1,
        IDS2_JAVACARD_TOKEN_INFO,
        IDS2_K1_K2_FAILURE,
        IDS2_PTW_MTH_NO_FP_SENSOR,
        IDS2_PTW_MTH_NO_JC,
        IDS2_PTW_MTH_NO_JC_READER,
        IDS2_PTW_PROG_DEACTIVATING_BIOS,
        IDS2_PTW_PROG_DEACTIVATING_FVE,
        IDS2_PTW_PROG_DEACTIVATING_OS,
        IDS2_PTW_PROG_DISABLING_BIOS,
        IDS2_PTW_PROG_DISABLING_FVE,
        IDS2_PTW_PROG_DISABLING_OS,
        IDS2_PTW_PROG_TITLE_OFF,
        IDS2_PTU_ERROR_VALIDATING_PASSWORD,
        IDS2_PTLSAFLTR_DESK_NOTIFICATION,
        IDS2_SB1,
        IDS2_SB2,
        IDS2_SB3,
        IDS2_SB4,
        IDS2_SB5,
        IDS2_SB6,
        IDS2_SB7,
        IDS2_CM1,
        IDS2_CM2,
        IDS2_CM3,
        IDS3_BIOS_HEADER,
        IDS3_PTW_TITLE,
        IDS3_PTW_LVL_BIOS_INVALID,
        IDS3_KEYS_OUT_OF_SYNCH,
        IDS3_PTW_BIOS_FULL_OF_USERS,
        IDS3_BAD_COPY_PREFIX,
        IDS3_BAD_COPY_MESSAGE,
        IDS3_INST_PLEASE_WAIT,
        IDS4_PTW_PSW_INVALID_NEW_PASSWORD,
        IDS4_PTW_PSW_INVALID_EXISTING_PASSWORD,
        IDS5_PTW_CAPSLOCK_ENABLED,
        IDS5_PTW_CAPSLOCK_ENABLED_CAPTION,
        IDS5_PTW_FVE_REBOOT_PROMPT,	
        IDS5_INST_PTHOST_OLD_VERSION_FOUND,
        IDS5_INST_FVE_LEGACY_DRIVE_ENCRYPTED_FOUND,
        IDS5_INST_FVE_LEGACY_DRIVE_ENCRYPTED_FOUND2,
        IDS5_PTW_METH_SENSOR_NOT_PRESENT,
        IDS5_PTW_METH_MULTIPLE_SENSORS_NOT_SUPPORTED,
        IDS5_PTW_METH_NONSECURE_SENSOR,
        IDS6_PTPOLICY_AllowSavingXML,
        IDS6_PTPOLICY_DebugLogging,
        IDS6_PTPOLICY_LaunchWizardOnSwipeToAction,
        IDS6_PTPOLICY_PlayDemoOnWizardStart,
        IDS6_PTPOLICY_WizardHasBeenRun,
        IDS6_PTPOLICY_AllowAttachedDebugger,
        IDS6_PTPOLICY_AllowLimitedUserToAddHimselfToADomain,
        IDS6_PTPOLICY_AllowLoadingOfUnsignedModules,
        IDS6_PTPOLICY_ANDTokenPolicyAllowed,
        IDS6_PTPOLICY_AskforBIOSAdminEveryTimePTWizardRuns,
        IDS6_PTPOLICY_DefaultDomainTokenPolicyHasBeenSet,
        IDS6_PTPOLICY_DesktopNotification,
        IDS6_PTPOLICY_DISPLAY_AllowAttachedDebugger,
        IDS6_PTPOLICY_DISPLAY_AllowLimitedUserToAddHimselfToADomain,
        IDS6_PTPOLICY_DISPLAY_AllowLoadingOfUnsignedModules,
        IDS6_PTPOLICY_DISPLAY_AllowSavingXML,
        IDS6_PTPOLICY_DISPLAY_ANDTokenPolicyAllowed,
        IDS6_PTPOLICY_DISPLAY_AskforBIOSAdminEveryTimePTWizardRuns,
        IDS6_PTPOLICY_DISPLAY_DebugLogging,
        IDS6_PTPOLICY_DISPLAY_DefaultDomainTokenPolicyHasBeenSet,
        IDS6_PTPOLICY_DISPLAY_DesktopNotification,
        IDS6_PTPOLICY_DISPLAY_ForceVerificationOfTrust,
        IDS6_PTPOLICY_DISPLAY_HPSpareKeyOverride,
        IDS6_PTPOLICY_DISPLAY_kSeedUpdated,
        IDS6_PTPOLICY_DISPLAY_LaunchWizardOnSwipeToAction,
        IDS6_PTPOLICY_DISPLAY_LegacyPasswordScancodeFilter,
        IDS6_PTPOLICY_DISPLAY_MaxPolicyProviders,
        IDS6_PTPOLICY_DISPLAY_NonPasswordTokenPolicyAllowed,
        IDS6_PTPOLICY_DISPLAY_OnFveChangeRebootImmediately,
        IDS6_PTPOLICY_DISPLAY_PlayDemoOnWizardStart,
        IDS6_PTPOLICY_DISPLAY_ShowPTBARBackupWelcome,
        IDS6_PTPOLICY_DISPLAY_ShowPTBARRestoreWelcome,
        IDS6_PTPOLICY_DISPLAY_UnconditionalMerge,
        IDS6_PTPOLICY_DISPLAY_ValidateXML,
        IDS6_PTPOLICY_DISPLAY_WizardHasBeenRun,
        IDS6_PTPOLICY_ForceVerificationOfTrust,
        IDS6_PTPOLICY_HPSpareKeyOverride,
        IDS6_PTPOLICY_kSeedUpdated,
        IDS6_PTPOLICY_LegacyPasswordScancodeFilter,
        IDS6_PTPOLICY_MaxPolicyProviders,
        IDS6_PTPOLICY_NonPasswordTokenPolicyAllowed,
        IDS6_PTPOLICY_OnFveChangeRebootImmediately,
        IDS6_PTPOLICY_ShowPTBARBackupWelcome,
        IDS6_PTPOLICY_ShowPTBARRestoreWelcome,
        IDS6_PTPOLICY_UnconditionalMerge,
        IDS6_PTPOLICY_ValidateXML,
        IDS7_PTPOLICY_AllowPolicyEdits,
        IDS7_PTPOLICY_DISPLAY_AllowPolicyEdits,
        IDS7_PTPOLICY_DISPLAY_PresentBiosDomain,
        IDS7_PTPOLICY_DISPLAY_PresentFveDomain,
        IDS7_PTPOLICY_PresentBiosDomain,
        IDS7_PTPOLICY_PresentFveDomain,
        IDS7_PTPOLICY_DefaultBiosAdminPassword,
        IDS7_PTPOLICY_DefaultFingerprintSensorOwnerPassword,
        IDS7_PTPOLICY_DISPLAY_DefaultBiosAdminPassword,
        IDS7_PTPOLICY_DISPLAY_DefaultFingerprintSensorOwnerPassword,
        IDS7_PTPOLICY_DISPLAY_EnableSpareKey,
        IDS7_PTPOLICY_DISPLAY_PresentJavaCardToken,
        IDS7_PTPOLICY_DISPLAY_PresentOsDomain,
        IDS7_PTPOLICY_EnableSpareKey,
        IDS7_PTPOLICY_PresentJavaCardToken,
        IDS7_PTPOLICY_PresentOsDomain,
        IDS7_PTPOLICY_DISPLAY_EnumMethod,
        IDS7_PTPOLICY_EnumMethod,
        IDS7_PTPOLICY_DISPLAY_SystemTrayIconDoubleClicked,
        IDS7_PTPOLICY_SystemTrayIconDoubleClicked,
        /// <summary>
        /// A trailing comma after the last member is legal C#, so new members can be appended below
        /// without editing this line.
        /// </summary>
        IDS7_PTW_DONT_SHOW_WIZ_ON_SWIPE,
        }

    //
    // ProtectTools String Class - Common Definition
    //
    public interface IPTStrings
    {
        /// <summary>
        /// Each member keeps its declared signature for interop. For the same reason, GetStringByID
        /// reports success through an int result and delivers its text through an out parameter.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        string GetString(string sID);

        /// <summary>
        /// Looks up a string for a named culture instead of the calling thread's UI culture.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        string GetStringEx(string sID, string sCultureName);

        /// <summary>
        /// Changes the UI culture of the calling thread only, which later GetString calls on that
        /// thread then use.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        void SetCulture(string sCultureName);

        /// <summary>
        /// Returns 0 when the key was found and 1 otherwise, with the text in sText.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetStringByID(string sID, out string sText);
    }

    //
    // ProtectTools String Class
    //
    [ClassInterface(ClassInterfaceType.None)]
    public class CPTStrings : IPTStrings
    {
        #region Constructor

        /// <summary>
        /// Builds the culture substitution table that GetString consults before each lookup. Any
        /// failure here is rethrown as a plain System.Exception whose message starts with the
        /// constructor name.
        /// </summary>
        public CPTStrings()
        {
            try
            {
                //
                // Initialize our culture substitution hashtable
                //
                m_dicLangSubst = new Dictionary <string, string>();

                //
                // Substitute zh-TW for these similar cultures. The OS resources may be missing the 
                // similar named resources e.g. zh-HK. 
                //
                m_dicLangSubst.Add("zh-HK", "zh-TW");
                // Dictionary.Add throws ArgumentException on a duplicate key, so entering the same
                // culture twice makes the constructor fail through the catch below.
                m_dicLangSubst.Add("zh-CHT", "zh-TW");
                m_dicLangSubst.Add("zh-Hant", "zh-TW");

                //
                // Substitute zh-CHS for these similar cultures.
                //
                m_dicLangSubst.Add("zh-Hans", "zh-CHS");
            }
            catch (System.Exception constructorEx)
            {
                // The original exception's message is kept in the new message, but the new
                // exception is created without the original as its inner exception.
                throw (new System.Exception("Exception in CPTStrings() constructor: " + constructorEx.Message));
            }
        }

        #endregion Constructor

        #region IPTStrings Members

        /// <summary>
        /// GetString, GetStringEx, SetCulture and GetStringByID are exposed to COM, while the enum
        /// helpers further down are not.
        /// </summary>
        [ComVisible(true)]
        public string GetString(string sID)
        {
            // The not-found text embeds the key, so a missing entry shows up visibly in the UI
            // instead of as a blank. For example, a missing key "ABC" yields "<<<String for 'ABC'
            // not found.>>>".
            string sRet = "<<<String for '" + sID + "' not found.>>>";
            
            // Every path through this method ends in a string. Problems in the local lookup become
            // the not-found text, and the substituted path returns whatever GetStringEx produces,
            // including its own error texts.
            try
            {
                //
                // See if the culture should be substituted.
                //
                string sCultureName;
                // CultureInfo.ToString yields the culture name, such as "zh-HK". Matching against
                // the table is exact and case-sensitive, so only the four listed names are
                // redirected. For example, with a UI culture of zh-HK the lookup runs as
                // GetStringEx(sID, "zh-TW").
                if (m_dicLangSubst.TryGetValue(System.Threading.Thread.CurrentThread.CurrentUICulture.ToString(),out sCultureName))
                {
                    //
                    // Yes - use the substituted culture.
                    //
                    sRet=GetStringEx(sID,sCultureName);
                }
                else
                {
                    // A new ResourceManager is created on every call. Its base name must match the
                    // embedded resource name in this assembly, or the lookup fails with
                    // MissingManifestResourceException.
                    ResourceManager resMan = new ResourceManager("PTStrings.Resources.Strings", Assembly.GetExecutingAssembly());

                    // Without a culture argument, ResourceManager uses the thread's current UI
                    // culture and falls back through parent cultures to the neutral resources. It
                    // returns null when the key exists in none of them.
                    sRet = resMan.GetString(sID);
                    if (sRet == null)
                    {
                        sRet = "<<<String for '" + sID + "' not found.>>>";
                    }
                }
            }
            catch (System.Resources.MissingManifestResourceException)
            {
                // This exception arises when neither the requested culture nor the neutral
                // resources can be found under the base name.
                sRet = "<<<String for '" + sID + "' not found.>>>";
            }
            catch
            {
                // Any other exception, including one that GetStringEx lets through, is also turned
                // into the not-found text, so callers never need to catch anything from this
                // method.
                sRet = "<<<String for '" + sID + "' not found.>>>";
            }

            return sRet;
        }

        /// <summary>
        /// Unlike GetString, this method does not consult the substitution table. It always looks
        /// up in the current UI culture, and it does not build a placeholder string.
        /// </summary>
        [ComVisible(true)]
        public int GetStringByID(string sID, out string sText)
        {
            // The status starts at 0 for success and is set to 1 on any failure.
            int iHr=0;
            // sText must be assigned before the try because of the out parameter. If the lookup
            // throws, the caller receives this empty string.
            sText = string.Empty;

            try
            {
                ResourceManager resMan = new ResourceManager("PTStrings.Resources.Strings", Assembly.GetExecutingAssembly());

                // When the key is absent, ResourceManager returns null, so sText ends as null
                // rather than empty, while the status becomes 1.
                sText = resMan.GetString(sID);
                if (sText == null)
                {
                    iHr=1;
                }
            }
            catch
            {
                // Every exception is reduced to status 1, and the exception's details are not
                // passed on.
                iHr=1;
            }

            return iHr;
        }

        /// <summary>
        /// The culture is taken from the argument instead of the thread, so calling this method
        /// does not change the thread's culture. GetString calls this method with a substituted
        /// culture name.
        /// </summary>
        [ComVisible(true)]
        public string GetStringEx(string sID, string sCultureName)
        {
            // This default is returned only when the lookup completes but yields no string. Each
            // caught exception replaces it with a text naming both the culture and the key.
            string sRet = "<<<String for '" + sID + "' not found.>>>";


            try
            {
                // Passing false means the culture's settings ignore user overrides from the
                // operating system. A null name raises ArgumentNullException, and an unrecognised
                // name raises an exception derived from ArgumentException.
                System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo(sCultureName, false);

                // This is the same base name and assembly that GetString and GetStringByID use, so
                // all three read one resource set.
                ResourceManager resMan = new ResourceManager("PTStrings.Resources.Strings", Assembly.GetExecutingAssembly());

                // ResourceManager.GetString with an explicit culture still falls back to parent
                // and neutral resources before returning null.
                sRet = resMan.GetString(sID, culture);
                if (sRet == null)
                {
                    sRet = "<<<String for '" + sID + "' not found.>>>";
                }
            }
            catch (System.ArgumentNullException)
            {
                // This handler also receives an ArgumentNullException raised by a null sID, not
                // only one raised by a null culture name.
                sRet = "<<<ArgumentNullException: Culture name: '" + sCultureName + "' for string '" + sID + "'.>>>";
            }
            catch (System.ArgumentException)
            {
                // This handler is placed after the ArgumentNullException handler. That order
                // matters because ArgumentNullException derives from ArgumentException.
                sRet = "<<<Invalid culture name: '" + sCultureName + "' for string '" + sID + "'.>>>";
            }
            catch (System.Resources.MissingManifestResourceException)
            {
                // Other exception types are not caught here, so they propagate to the caller. When
                // the caller is GetString, its general catch handles them.
                sRet = "<<<MissingManifestResouceException: culture name: '" + sCultureName + "' string ID: '" + sID + "'>>>";
            }

            // Callers can tell a successful lookup from a failure only by the text itself, since
            // every failure text begins with "<<<".
            return sRet;
        }

        /// <summary>
        /// This affects only the calling thread's UI culture, which GetString then uses both for
        /// the substitution check and for its resource lookup.
        /// </summary>
        [ComVisible(true)]
        public void SetCulture(string sCultureName)
        {
            // A null or unrecognised culture name is ignored without any error, leaving the
            // thread's current UI culture unchanged.
            try
            {
                // The culture is built with false for the same reason as in GetStringEx: settings
                // come from the culture data, not from user overrides.
                System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo(sCultureName, false);

                // This assignment is reached only if the culture was constructed without throwing,
                // so a failed call never leaves a half-applied culture.
                Thread.CurrentThread.CurrentUICulture = culture;
            }
            catch (System.ArgumentNullException)
            {
            }
            catch (System.ArgumentException)
            {
            }

        }

        #endregion IPTStrings Members

        #region Public functions

        /// <summary>
        /// These helpers are hidden from COM and serve managed callers. They turn an enum member
        /// into its name and look that name up through GetString, so culture substitution and the
        /// not-found text apply. For example, _T(enCommonStrings.IDS_BTNOK) looks up the key
        /// "IDS_BTNOK".
        /// </summary>
        [ComVisible(false)]
        public string _T(enCommonStrings E)
        {
            return (GetString(E.ToString()));
        }

        /// <summary>
        /// This helper behaves exactly like _T, giving a second spelling for the same lookup.
        /// </summary>
        [ComVisible(false)]
        public string TEXT(enCommonStrings E)
        {
            return (GetString(E.ToString()));
        }

        #endregion Public functions

        #region Private Data

        /// <summary>
        /// Maps a UI culture name to the culture whose resources are used instead. The map is
        /// filled only in the constructor and read only by GetString, and its keys use the default
        /// ordinal, case-sensitive comparison.
        /// </summary>
        private Dictionary<string, string> m_dicLangSubst;

        #endregion  Private Data

    }
}
