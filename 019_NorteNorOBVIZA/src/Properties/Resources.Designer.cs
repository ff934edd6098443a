namespace NorteNor.OBVIZA.Framework.Properties {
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
                    resourceMan = new global::System.Resources.ResourceManager("NorteNor.OBVIZA.Framework.Properties.Resources", typeof(Resources).Assembly);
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

        public static string AuthenticationGuard_Text_Description {
            get {
                return ResourceManager.GetString("AuthenticationGuard_Text_Description", resourceCulture);
            }
        }

        public static string AuthenticationGuard_Text_Title {
            get {
                return ResourceManager.GetString("AuthenticationGuard_Text_Title", resourceCulture);
            }
        }

        public static string CounterCritical_Text_Title {
            get {
                return ResourceManager.GetString("CounterCritical_Text_Title", resourceCulture);
            }
        }

        public static string CounterWarning_Text_Title {
            get {
                return ResourceManager.GetString("CounterWarning_Text_Title", resourceCulture);
            }
        }
    }
}
