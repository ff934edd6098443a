namespace NorteNor.OBVIZA.Pin.IA.Properties {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("NorteNor.OBVIZA.Pin.IA.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        /// <summary>
        ///   Looks up a localized string similar to OK.
        /// </summary>
        internal static string Button_OK {
            get {
                return ResourceManager.GetString("Button_OK", resourceCulture);
            }
        }
        /// <summary>
        ///   Looks up a localized string similar to Could not find the MFA library.
        /// </summary>
        internal static string Exception_CouldNotFindMfaLibrary {
            get {
                return ResourceManager.GetString("Exception_CouldNotFindMfaLibrary", resourceCulture);
            }
        }
        /// <summary>
        ///   Looks up a localized string similar to The install path of the MFA library is not in the registry.
        /// </summary>
        internal static string Exception_CouldNotFindRegistry {
            get {
                return ResourceManager.GetString("Exception_CouldNotFindRegistry", resourceCulture);
            }
        }
        /// <summary>
        ///   Looks up a localized string similar to PIN.
        /// </summary>
        internal static string Pin_DisplayName {
            get {
                return ResourceManager.GetString("Pin_DisplayName", resourceCulture);
            }
        }
        /// <summary>
        ///   Looks up a localized string similar to PTD PIN is now enrolled.
        /// </summary>
        internal static string PtdPinEnrollmentPage_Enrollment_SuccesfullyEnrolled {
            get {
                return ResourceManager.GetString("PtdPinEnrollmentPage_Enrollment_SuccesfullyEnrolled", resourceCulture);
            }
        }
        /// <summary>
        ///   Looks up a localized string similar to PTD PIN is now un-enrolled.
        /// </summary>
        internal static string PtdPinEnrollmentPage_Enrollment_SuccesfullyUnenrolled {
            get {
                return ResourceManager.GetString("PtdPinEnrollmentPage_Enrollment_SuccesfullyUnenrolled", resourceCulture);
            }
        }
        /// <summary>
        ///   Looks up a localized string similar to You have exceeded the limit of failed attempts to remove the PTD PIN authentication factor. Try again after 59:59 minutes. If you remember your PIN, it will be disabled.
        /// </summary>
        internal static string PtdPinEnrollmentPage_Unenrollment_LockedOut {
            get {
                return ResourceManager.GetString("PtdPinEnrollmentPage_Unenrollment_LockedOut", resourceCulture);
            }
        }
    }
}
