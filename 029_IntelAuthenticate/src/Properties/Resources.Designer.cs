namespace Intel.Authenticate.Properties
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	public class Resources
	{

		private static global::System.Resources.ResourceManager resourceMan;

		private static global::System.Globalization.CultureInfo resourceCulture;

		internal Resources()
		{
		}

		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if ((resourceMan == null))
				{
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Intel.Authenticate.Properties.Resources", typeof(Resources).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}

		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public static global::System.Globalization.CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Password.
		/// </summary>
		public static string CredProv_FieldDescriptor_Password_Text
		{
			get
			{
				return ResourceManager.GetString("CredProv_FieldDescriptor_Password_Text", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Windows Credential Provider.
		/// </summary>
		public static string CredProv_FieldDescriptor_ProviderName_Text
		{
			get
			{
				return ResourceManager.GetString("CredProv_FieldDescriptor_ProviderName_Text", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Submit.
		/// </summary>
		public static string CredProv_FieldDescriptor_SubmitButton_Text
		{
			get
			{
				return ResourceManager.GetString("CredProv_FieldDescriptor_SubmitButton_Text", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Please Authenticate with the Microsoft Face Recognition.
		/// </summary>
		public static string CredProv_FieldDescriptor_TileImage_Text
		{
			get
			{
				return ResourceManager.GetString("CredProv_FieldDescriptor_TileImage_Text", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to User name.
		/// </summary>
		public static string CredProv_FieldDescriptor_UserName_Text
		{
			get
			{
				return ResourceManager.GetString("CredProv_FieldDescriptor_UserName_Text", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Microsoft Face.
		/// </summary>
		public static string CredProv_Plugin_FormalName
		{
			get
			{
				return ResourceManager.GetString("CredProv_Plugin_FormalName", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Submit.
		/// </summary>
		public static string CredProv_Plugin_SubmitButton_Submit
		{
			get
			{
				return ResourceManager.GetString("CredProv_Plugin_SubmitButton_Submit", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Could not find the MFA library at &apos;{0}&apos;..
		/// </summary>
		public static string Exception_CouldNotFindMfaLibrary
		{
			get
			{
				return ResourceManager.GetString("Exception_CouldNotFindMfaLibrary", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Could not find registry key &apos;{0}&apos;..
		/// </summary>
		public static string Exception_CouldNotFindRegistry
		{
			get
			{
				return ResourceManager.GetString("Exception_CouldNotFindRegistry", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Could not initialize MFA.
		/// </summary>
		public static string Exception_CouldNotInitializeMfa
		{
			get
			{
				return ResourceManager.GetString("Exception_CouldNotInitializeMfa", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Could not load the MFA library.
		/// </summary>
		public static string Exception_CouldNotLoadMfaLibrary
		{
			get
			{
				return ResourceManager.GetString("Exception_CouldNotLoadMfaLibrary", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Could not unload the MFA library.
		/// </summary>
		public static string Exception_CouldNotUnloadMfaLibrary
		{
			get
			{
				return ResourceManager.GetString("Exception_CouldNotUnloadMfaLibrary", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Intel Authenticate not installed..
		/// </summary>
		public static string Exception_DllNotFound
		{
			get
			{
				return ResourceManager.GetString("Exception_DllNotFound", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Could not find &apos;mfaInitialize&apos; function..
		/// </summary>
		public static string Exception_InitializeMfaFunctionNotFound
		{
			get
			{
				return ResourceManager.GetString("Exception_InitializeMfaFunctionNotFound", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to You are already enrolled in Face..
		/// </summary>
		public static string FaceEnrollmentPage_Enrollment_AlreadyEnrolled
		{
			get
			{
				return ResourceManager.GetString("FaceEnrollmentPage_Enrollment_AlreadyEnrolled", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Enrollment has failed. Please try again..
		/// </summary>
		public static string FaceEnrollmentPage_Enrollment_DefaultError
		{
			get
			{
				return ResourceManager.GetString("FaceEnrollmentPage_Enrollment_DefaultError", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Enrollment has failed..
		/// </summary>
		public static string FaceEnrollmentPage_Enrollment_EnrollmentError
		{
			get
			{
				return ResourceManager.GetString("FaceEnrollmentPage_Enrollment_EnrollmentError", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Enrollment has failed. Please try again..
		/// </summary>
		public static string FaceEnrollmentPage_Enrollment_InvalidParameterError
		{
			get
			{
				return ResourceManager.GetString("FaceEnrollmentPage_Enrollment_InvalidParameterError", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to You are now enrolled in Face..
		/// </summary>
		public static string FaceEnrollmentPage_Enrollment_SuccesfullyEnrolled
		{
			get
			{
				return ResourceManager.GetString("FaceEnrollmentPage_Enrollment_SuccesfullyEnrolled", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to You have successfully unenrolled..
		/// </summary>
		public static string FaceEnrollmentPage_Enrollment_SuccesfullyUnenrolled
		{
			get
			{
				return ResourceManager.GetString("FaceEnrollmentPage_Enrollment_SuccesfullyUnenrolled", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Please ensure that your camera is turned on..
		/// </summary>
		public static string FaceEnrollmentPage_Instructions_Note
		{
			get
			{
				return ResourceManager.GetString("FaceEnrollmentPage_Instructions_Note", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Click the button below to set up Face Recognition..
		/// </summary>
		public static string FaceEnrollmentPage_Instructions_Text
		{
			get
			{
				return ResourceManager.GetString("FaceEnrollmentPage_Instructions_Text", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Enroll.
		/// </summary>
		public static string FaceEnrollmentPage_UnEnroll_Button_Content_Enroll
		{
			get
			{
				return ResourceManager.GetString("FaceEnrollmentPage_UnEnroll_Button_Content_Enroll", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Unenroll.
		/// </summary>
		public static string FaceEnrollmentPage_UnEnroll_Button_Content_Unenroll
		{
			get
			{
				return ResourceManager.GetString("FaceEnrollmentPage_UnEnroll_Button_Content_Unenroll", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Unenrollment has been canceled..
		/// </summary>
		public static string FaceEnrollmentPage_Unenrollment_Canceled
		{
			get
			{
				return ResourceManager.GetString("FaceEnrollmentPage_Unenrollment_Canceled", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Unenrollment has failed..
		/// </summary>
		public static string FaceEnrollmentPage_Unenrollment_DefaultError
		{
			get
			{
				return ResourceManager.GetString("FaceEnrollmentPage_Unenrollment_DefaultError", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to You are enrolled but locked out of authentication methods requiring Anti-Spoofing..
		/// </summary>
		public static string FaceEnrollmentPage_Unenrollment_LockedOut
		{
			get
			{
				return ResourceManager.GetString("FaceEnrollmentPage_Unenrollment_LockedOut", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Use Face Recognition.
		/// </summary>
		public static string Plugin_Description
		{
			get
			{
				return ResourceManager.GetString("Plugin_Description", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Face.
		/// </summary>
		public static string Plugin_FormalName
		{
			get
			{
				return ResourceManager.GetString("Plugin_FormalName", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Face Recognition.
		/// </summary>
		public static string Plugin_FriendlyName
		{
			get
			{
				return ResourceManager.GetString("Plugin_FriendlyName", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Authenticate using Face Recognition.
		/// </summary>
		public static string Plugin_Tooltip
		{
			get
			{
				return ResourceManager.GetString("Plugin_Tooltip", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Admin credential has already been set..
		/// </summary>
		public static string ReturnCode_AdminCredentialAlreadySet_0xA0000045
		{
			get
			{
				return ResourceManager.GetString("ReturnCode_AdminCredentialAlreadySet_0xA0000045", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Admin credential has not been set..
		/// </summary>
		public static string ReturnCode_AdminCredentialNotSet_0xA0000046
		{
			get
			{
				return ResourceManager.GetString("ReturnCode_AdminCredentialNotSet_0xA0000046", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Provided administration data is corrupt..
		/// </summary>
		public static string ReturnCode_AdministrationDataError_0xA0000042
		{
			get
			{
				return ResourceManager.GetString("ReturnCode_AdministrationDataError_0xA0000042", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Unexpected error while performing an administration operation..
		/// </summary>
		public static string ReturnCode_AdministrationOperationError_0xA0000044
		{
			get
			{
				return ResourceManager.GetString("ReturnCode_AdministrationOperationError_0xA0000044", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to User is already enrolled..
		/// </summary>
		public static string ReturnCode_AlreadyEnrolledError_0xA0000037
		{
			get
			{
				return ResourceManager.GetString("ReturnCode_AlreadyEnrolledError_0xA0000037", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Authentication operation is already in process..
		/// </summary>
		public static string ReturnCode_AuthenticationBusy_0xA0000059
		{
			get
			{
				return ResourceManager.GetString("ReturnCode_AuthenticationBusy_0xA0000059", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Unexpected error while performing an authentication operation..
		/// </summary>
		public static string ReturnCode_AuthenticationError_0xA0000051
		{
			get
			{
				return ResourceManager.GetString("ReturnCode_AuthenticationError_0xA0000051", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Authentication process finalized before being closed..
		/// </summary>
		public static string ReturnCode_AuthenticationFinalizedBeforeBeingClosed_0xA000005B
		{
			get
			{
				return ResourceManager.GetString("ReturnCode_AuthenticationFinalizedBeforeBeingClosed_0xA000005B", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Could not complete an authentication operation due to a connection problem..
		/// </summary>
		public static string ReturnCode_AuthenticationTimeout_0xA000005A
		{
			get
			{
				return ResourceManager.GetString("ReturnCode_AuthenticationTimeout_0xA000005A", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Currently performing an operation. MFA API do not support multithreading..
		/// </summary>
		public static string ReturnCode_CurrentlyBusy_0xA0000048
		{
			get
			{
				return ResourceManager.GetString("ReturnCode_CurrentlyBusy_0xA0000048", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Unexpected error occurred while enrolling..
		/// </summary>
		public static string ReturnCode_EnrollmentError_0xA0000038
		{
			get
			{
				return ResourceManager.GetString("ReturnCode_EnrollmentError_0xA0000038", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Reached the limitation of enrolling via MFA. Cannot add additional biometric factor..
		/// </summary>
		public static string ReturnCode_EnrollmentLimitReachedError_0xA0000040
		{
			get
			{
				return ResourceManager.GetString("ReturnCode_EnrollmentLimitReachedError_0xA0000040", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Wrong PIN while verifying user&apos;s identity..
		/// </summary>
		public static string ReturnCode_EnrollmentPinError_0xA0000039
		{
			get
			{
				return ResourceManager.GetString("ReturnCode_EnrollmentPinError_0xA0000039", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Unexpected error occurred while enrolling..
		/// </summary>
		public static string ReturnCode_ExternalFactorError_0xA0000056
		{
			get
			{
				return ResourceManager.GetString("ReturnCode_ExternalFactorError_0xA0000056", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to A previous authentication has already completed..
		/// </summary>
		public static string ReturnCode_FactorAlreadyAuthenticated_0xA0000058
		{
			get
			{
				return ResourceManager.GetString("ReturnCode_FactorAlreadyAuthenticated_0xA0000058", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Attempted to verify a factor that was not enrolled..
		/// </summary>
		public static string ReturnCode_FactorNotPreEnrolled_0xA0000053
		{
			get
			{
				return ResourceManager.GetString("ReturnCode_FactorNotPreEnrolled_0xA0000053", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to A previous authentication has already completed..
		/// </summary>
		public static string ReturnCode_FactorNotRelevant_0xA000005C
		{
			get
			{
				return ResourceManager.GetString("ReturnCode_FactorNotRelevant_0xA000005C", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Wrong user..
		/// </summary>
		public static string ReturnCode_ImproperUser_0xA0000055
		{
			get
			{
				return ResourceManager.GetString("ReturnCode_ImproperUser_0xA0000055", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Supplied buffer is too small..
		/// </summary>
		public static string ReturnCode_InsufficientBufferError_0xA0000036
		{
			get
			{
				return ResourceManager.GetString("ReturnCode_InsufficientBufferError_0xA0000036", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Invalid parameter passed to MFA..
		/// </summary>
		public static string ReturnCode_InvalidParameterError_0xA0000035
		{
			get
			{
				return ResourceManager.GetString("ReturnCode_InvalidParameterError_0xA0000035", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to User is not enrolled..
		/// </summary>
		public static string ReturnCode_NotEnrolledError_0xA0000041
		{
			get
			{
				return ResourceManager.GetString("ReturnCode_NotEnrolledError_0xA0000041", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Base MFA policy is not defined. IA is not installed properly..
		/// </summary>
		public static string ReturnCode_NotImplementedError_0xA0000034
		{
			get
			{
				return ResourceManager.GetString("ReturnCode_NotImplementedError_0xA0000034", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to MFA policy is incompatible with the current version of MFA. IA is not installed properly..
		/// </summary>
		public static string ReturnCode_PolicyError_0xA0000032
		{
			get
			{
				return ResourceManager.GetString("ReturnCode_PolicyError_0xA0000032", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to MFA performed an operation that required a policy before a policy was loaded. IA is not installed properly..
		/// </summary>
		public static string ReturnCode_PolicyNotSetError_0xA0000050
		{
			get
			{
				return ResourceManager.GetString("ReturnCode_PolicyNotSetError_0xA0000050", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Failed to set a signed policy or unsign a policy. IA is not installed properly..
		/// </summary>
		public static string ReturnCode_PolicySignatureError_0xA0000033
		{
			get
			{
				return ResourceManager.GetString("ReturnCode_PolicySignatureError_0xA0000033", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Failed to set certificate policy. IA is not installed properly..
		/// </summary>
		public static string ReturnCode_SetCertificateError_0xA0000049
		{
			get
			{
				return ResourceManager.GetString("ReturnCode_SetCertificateError_0xA0000049", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to False..
		/// </summary>
		public static string ReturnCode_SFalse_0x00000001
		{
			get
			{
				return ResourceManager.GetString("ReturnCode_SFalse_0x00000001", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Failed to verify policy signature. Policy may have been tampered with. Re-install Intel Authenticate..
		/// </summary>
		public static string ReturnCode_SignatureVerificationFailed_0xA0000047
		{
			get
			{
				return ResourceManager.GetString("ReturnCode_SignatureVerificationFailed_0xA0000047", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Command succeeded..
		/// </summary>
		public static string ReturnCode_SOk_0x00000000
		{
			get
			{
				return ResourceManager.GetString("ReturnCode_SOk_0x00000000", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Operation not applicable..
		/// </summary>
		public static string ReturnCode_SOperationInapplicable_0x20000004
		{
			get
			{
				return ResourceManager.GetString("ReturnCode_SOperationInapplicable_0x20000004", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Unexpected error while performing an operation..
		/// </summary>
		public static string ReturnCode_SystemError_0xA0000031
		{
			get
			{
				return ResourceManager.GetString("ReturnCode_SystemError_0xA0000031", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Reached the maximum number of open handles. Can keep only two unenrolled handles and one enrolled handle for each user. Close a handle and try again..
		/// </summary>
		public static string ReturnCode_TooManyHandles_0xA0000043
		{
			get
			{
				return ResourceManager.GetString("ReturnCode_TooManyHandles_0xA0000043", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Unexpected error occurred while unenrolling..
		/// </summary>
		public static string ReturnCode_UnenrollmentError_0xA0000057
		{
			get
			{
				return ResourceManager.GetString("ReturnCode_UnenrollmentError_0xA0000057", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Wrong factor..
		/// </summary>
		public static string ReturnCode_UnsupportedFactor_0xA0000052
		{
			get
			{
				return ResourceManager.GetString("ReturnCode_UnsupportedFactor_0xA0000052", resourceCulture);
			}
		}
	}
}
