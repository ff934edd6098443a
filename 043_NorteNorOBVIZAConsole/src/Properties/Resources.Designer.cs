namespace NorteNor.OBVIZA.Console.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    resourceMan = new global::System.Resources.ResourceManager("NorteNor.OBVIZA.Console.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string About_DisplayName {
            get {
                return ResourceManager.GetString("About_DisplayName", resourceCulture);
            }
        }

        public static string Content_GoBack {
            get {
                return ResourceManager.GetString("Content_GoBack", resourceCulture);
            }
        }

        public static string DeviceSecurity_DisplayName {
            get {
                return ResourceManager.GetString("DeviceSecurity_DisplayName", resourceCulture);
            }
        }

        public static string Header_Text_RebootRequired {
            get {
                return ResourceManager.GetString("Header_Text_RebootRequired", resourceCulture);
            }
        }

        public static string Home_DisplayName {
            get {
                return ResourceManager.GetString("Home_DisplayName", resourceCulture);
            }
        }

        public static string Home_Settings {
            get {
                return ResourceManager.GetString("Home_Settings", resourceCulture);
            }
        }

        public static string IdentitySecurity_DisplayName {
            get {
                return ResourceManager.GetString("IdentitySecurity_DisplayName", resourceCulture);
            }
        }

        public static string IntelAuthenticate_DisplayName {
            get {
                return ResourceManager.GetString("IntelAuthenticate_DisplayName", resourceCulture);
            }
        }

        public static string SecuritySetup_DisplayName {
            get {
                return ResourceManager.GetString("SecuritySetup_DisplayName", resourceCulture);
            }
        }

        public static string SecuritySetup_Review_AuthenticationOptions_Description {
            get {
                return ResourceManager.GetString("SecuritySetup_Review_AuthenticationOptions_Description", resourceCulture);
            }
        }

        public static string SecuritySetup_Review_DisplayName {
            get {
                return ResourceManager.GetString("SecuritySetup_Review_DisplayName", resourceCulture);
            }
        }

        public static string SecuritySetup_Review_Finish {
            get {
                return ResourceManager.GetString("SecuritySetup_Review_Finish", resourceCulture);
            }
        }

        public static string SecuritySetup_Review_IdentitySecurityOptions_Description {
            get {
                return ResourceManager.GetString("SecuritySetup_Review_IdentitySecurityOptions_Description", resourceCulture);
            }
        }

        public static string SecuritySetup_Review_Password_DisplayName {
            get {
                return ResourceManager.GetString("SecuritySetup_Review_Password_DisplayName", resourceCulture);
            }
        }

        public static string SecuritySetup_Review_RecoveryOptions_Description {
            get {
                return ResourceManager.GetString("SecuritySetup_Review_RecoveryOptions_Description", resourceCulture);
            }
        }

        public static string SecuritySetup_Review_SecurityOptions_Description {
            get {
                return ResourceManager.GetString("SecuritySetup_Review_SecurityOptions_Description", resourceCulture);
            }
        }

        public static string SecuritySetup_Welcome_DisplayName {
            get {
                return ResourceManager.GetString("SecuritySetup_Welcome_DisplayName", resourceCulture);
            }
        }

        public static string SecuritySetup_Welcome_Validation_ConfirmNewPassword_Required {
            get {
                return ResourceManager.GetString("SecuritySetup_Welcome_Validation_ConfirmNewPassword_Required", resourceCulture);
            }
        }

        public static string SecuritySetup_Welcome_Validation_NewPassword_Required {
            get {
                return ResourceManager.GetString("SecuritySetup_Welcome_Validation_NewPassword_Required", resourceCulture);
            }
        }

        public static string SecuritySetup_Welcome_Validation_NotIdentical {
            get {
                return ResourceManager.GetString("SecuritySetup_Welcome_Validation_NotIdentical", resourceCulture);
            }
        }

        public static string UserInformation_Text_Administrator {
            get {
                return ResourceManager.GetString("UserInformation_Text_Administrator", resourceCulture);
            }
        }

        public static string UserInformation_Text_User {
            get {
                return ResourceManager.GetString("UserInformation_Text_User", resourceCulture);
            }
        }
    }
}
