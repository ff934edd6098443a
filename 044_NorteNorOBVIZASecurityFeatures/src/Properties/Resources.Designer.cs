namespace NorteNor.OBVIZA.SecurityFeatures.Properties {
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
                    resourceMan = new global::System.Resources.ResourceManager("NorteNor.OBVIZA.SecurityFeatures.Properties.Resources", typeof(Resources).Assembly);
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
        
        /// <summary>
        ///   Looks up a localized string similar to Security Features.
        /// </summary>
        public static string SecurityFeatures_DisplayName {
            get {
                return ResourceManager.GetString("SecurityFeatures_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to One Step Logon.
        /// </summary>
        public static string SecurityFeatures_OneStepLogon_Title {
            get {
                return ResourceManager.GetString("SecurityFeatures_OneStepLogon_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pre-boot Security.
        /// </summary>
        public static string SecurityFeatures_PreBoot_Title {
            get {
                return ResourceManager.GetString("SecurityFeatures_PreBoot_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your settings have been updated..
        /// </summary>
        public static string SecurityFeatures_Settings_Message_Saved {
            get {
                return ResourceManager.GetString("SecurityFeatures_Settings_Message_Saved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Windows Logon Security.
        /// </summary>
        public static string SecurityFeatures_WindowsLogon_Title {
            get {
                return ResourceManager.GetString("SecurityFeatures_WindowsLogon_Title", resourceCulture);
            }
        }
    }
}
