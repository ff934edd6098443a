namespace NorteNor.OBVIZA.Face.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("NorteNor.OBVIZA.Face.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string Authentication_Button_ReStart {
            get {
                return ResourceManager.GetString("Authentication_Button_ReStart", resourceCulture);
            }
        }
        
        public static string Authentication_Button_Start {
            get {
                return ResourceManager.GetString("Authentication_Button_Start", resourceCulture);
            }
        }
        
        public static string Authentication_Failed {
            get {
                return ResourceManager.GetString("Authentication_Failed", resourceCulture);
            }
        }
        
        public static string Authentication_InProgress {
            get {
                return ResourceManager.GetString("Authentication_InProgress", resourceCulture);
            }
        }
        
        public static string Authentication_NoCameras {
            get {
                return ResourceManager.GetString("Authentication_NoCameras", resourceCulture);
            }
        }
        
        public static string Authentication_Success {
            get {
                return ResourceManager.GetString("Authentication_Success", resourceCulture);
            }
        }
        
        public static string Button_Cancel {
            get {
                return ResourceManager.GetString("Button_Cancel", resourceCulture);
            }
        }
        
        public static string Button_Delete {
            get {
                return ResourceManager.GetString("Button_Delete", resourceCulture);
            }
        }
        
        public static string Button_Enroll {
            get {
                return ResourceManager.GetString("Button_Enroll", resourceCulture);
            }
        }
        
        public static string Button_OK {
            get {
                return ResourceManager.GetString("Button_OK", resourceCulture);
            }
        }
        
        public static string Button_Save {
            get {
                return ResourceManager.GetString("Button_Save", resourceCulture);
            }
        }
        
        public static string Button_SignInOptions {
            get {
                return ResourceManager.GetString("Button_SignInOptions", resourceCulture);
            }
        }
        
        public static string Enrollment_Description {
            get {
                return ResourceManager.GetString("Enrollment_Description", resourceCulture);
            }
        }
        
        public static string Enrollment_Message_DeleteSuccess {
            get {
                return ResourceManager.GetString("Enrollment_Message_DeleteSuccess", resourceCulture);
            }
        }
        
        public static string Enrollment_Message_EnrollSuccess {
            get {
                return ResourceManager.GetString("Enrollment_Message_EnrollSuccess", resourceCulture);
            }
        }
        
        public static string Enrollment_Message_NotSupported {
            get {
                return ResourceManager.GetString("Enrollment_Message_NotSupported", resourceCulture);
            }
        }
        
        public static string Enrollment_Text_EnrollDescription {
            get {
                return ResourceManager.GetString("Enrollment_Text_EnrollDescription", resourceCulture);
            }
        }
        
        public static string Enrollment_Text_Enrolled {
            get {
                return ResourceManager.GetString("Enrollment_Text_Enrolled", resourceCulture);
            }
        }
        
        public static string Enrollment_Text_NoCameras {
            get {
                return ResourceManager.GetString("Enrollment_Text_NoCameras", resourceCulture);
            }
        }
        
        public static string Enrollment_Text_SignInOptionsDescription {
            get {
                return ResourceManager.GetString("Enrollment_Text_SignInOptionsDescription", resourceCulture);
            }
        }
        
        public static string Face_DisplayName {
            get {
                return ResourceManager.GetString("Face_DisplayName", resourceCulture);
            }
        }
        
        public static string Face_QualityFeedback_AmbiguousTarget {
            get {
                return ResourceManager.GetString("Face_QualityFeedback_AmbiguousTarget", resourceCulture);
            }
        }
        
        public static string Face_QualityFeedback_EyesOccluded {
            get {
                return ResourceManager.GetString("Face_QualityFeedback_EyesOccluded", resourceCulture);
            }
        }
        
        public static string Face_QualityFeedback_PoorQuality {
            get {
                return ResourceManager.GetString("Face_QualityFeedback_PoorQuality", resourceCulture);
            }
        }
        
        public static string Face_QualityFeedback_SpoofDetected {
            get {
                return ResourceManager.GetString("Face_QualityFeedback_SpoofDetected", resourceCulture);
            }
        }
        
        public static string Face_QualityFeedback_ToNear {
            get {
                return ResourceManager.GetString("Face_QualityFeedback_ToNear", resourceCulture);
            }
        }
        
        public static string Face_QualityFeedback_TooBright {
            get {
                return ResourceManager.GetString("Face_QualityFeedback_TooBright", resourceCulture);
            }
        }
        
        public static string Face_QualityFeedback_TooDark {
            get {
                return ResourceManager.GetString("Face_QualityFeedback_TooDark", resourceCulture);
            }
        }
        
        public static string Face_QualityFeedback_TooFar {
            get {
                return ResourceManager.GetString("Face_QualityFeedback_TooFar", resourceCulture);
            }
        }
        
        public static string Face_QualityFeedback_TooHigh {
            get {
                return ResourceManager.GetString("Face_QualityFeedback_TooHigh", resourceCulture);
            }
        }
        
        public static string Face_QualityFeedback_TooLeft {
            get {
                return ResourceManager.GetString("Face_QualityFeedback_TooLeft", resourceCulture);
            }
        }
        
        public static string Face_QualityFeedback_TooLow {
            get {
                return ResourceManager.GetString("Face_QualityFeedback_TooLow", resourceCulture);
            }
        }
        
        public static string Face_QualityFeedback_TooRight {
            get {
                return ResourceManager.GetString("Face_QualityFeedback_TooRight", resourceCulture);
            }
        }
        
        public static string Face_QualityFeedback_WrongOrentation {
            get {
                return ResourceManager.GetString("Face_QualityFeedback_WrongOrentation", resourceCulture);
            }
        }
    }
}
