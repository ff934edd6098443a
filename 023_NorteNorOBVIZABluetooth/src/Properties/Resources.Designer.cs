namespace NorteNor.OBVIZA.Bluetooth.Properties {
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("NorteNor.OBVIZA.Bluetooth.Properties.Resources", typeof(Resources).Assembly);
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
        
        public static string Authentication_Message_NotIdentifyUser {
            get {
                return ResourceManager.GetString("Authentication_Message_NotIdentifyUser", resourceCulture);
            }
        }
        
        public static string Authentication_Text_Devices {
            get {
                return ResourceManager.GetString("Authentication_Text_Devices", resourceCulture);
            }
        }
        
        public static string Authentication_Text_DeviceSelect {
            get {
                return ResourceManager.GetString("Authentication_Text_DeviceSelect", resourceCulture);
            }
        }
        
        public static string Authentication_Text_DeviceVerified {
            get {
                return ResourceManager.GetString("Authentication_Text_DeviceVerified", resourceCulture);
            }
        }
        
        public static string Authentication_Text_Search {
            get {
                return ResourceManager.GetString("Authentication_Text_Search", resourceCulture);
            }
        }
        
        public static string Authentication_Warning_BluetoothNotConnected {
            get {
                return ResourceManager.GetString("Authentication_Warning_BluetoothNotConnected", resourceCulture);
            }
        }
        
        public static string Authentication_Warning_BluetoothOff {
            get {
                return ResourceManager.GetString("Authentication_Warning_BluetoothOff", resourceCulture);
            }
        }
        
        public static string Bluetooth_DisplayName {
            get {
                return ResourceManager.GetString("Bluetooth_DisplayName", resourceCulture);
            }
        }
        
        public static string Button_Cancel {
            get {
                return ResourceManager.GetString("Button_Cancel", resourceCulture);
            }
        }
        
        public static string Button_Close {
            get {
                return ResourceManager.GetString("Button_Close", resourceCulture);
            }
        }
        
        public static string Button_Delete {
            get {
                return ResourceManager.GetString("Button_Delete", resourceCulture);
            }
        }
        
        public static string Button_OK {
            get {
                return ResourceManager.GetString("Button_OK", resourceCulture);
            }
        }
        
        public static string Button_RestoreDefaults {
            get {
                return ResourceManager.GetString("Button_RestoreDefaults", resourceCulture);
            }
        }
        
        public static string Button_Save {
            get {
                return ResourceManager.GetString("Button_Save", resourceCulture);
            }
        }
        
        public static string Enrollment_DisplayName {
            get {
                return ResourceManager.GetString("Enrollment_DisplayName", resourceCulture);
            }
        }
        
        public static string Enrollment_Error_EnrolledToTherUser {
            get {
                return ResourceManager.GetString("Enrollment_Error_EnrolledToTherUser", resourceCulture);
            }
        }
        
        public static string Enrollment_Message_ConfirmDelete {
            get {
                return ResourceManager.GetString("Enrollment_Message_ConfirmDelete", resourceCulture);
            }
        }
        
        public static string Enrollment_Text_Description {
            get {
                return ResourceManager.GetString("Enrollment_Text_Description", resourceCulture);
            }
        }
        
        public static string Enrollment_Text_Devices {
            get {
                return ResourceManager.GetString("Enrollment_Text_Devices", resourceCulture);
            }
        }
        
        public static string Enrollment_Text_Enroll {
            get {
                return ResourceManager.GetString("Enrollment_Text_Enroll", resourceCulture);
            }
        }
        
        public static string Enrollment_Text_Enrolled {
            get {
                return ResourceManager.GetString("Enrollment_Text_Enrolled", resourceCulture);
            }
        }
        
        public static string Enrollment_Text_PairingCodeDescription {
            get {
                return ResourceManager.GetString("Enrollment_Text_PairingCodeDescription", resourceCulture);
            }
        }
        
        public static string Enrollment_Text_RemoveAll {
            get {
                return ResourceManager.GetString("Enrollment_Text_RemoveAll", resourceCulture);
            }
        }
        
        public static string Enrollment_Text_Search {
            get {
                return ResourceManager.GetString("Enrollment_Text_Search", resourceCulture);
            }
        }
        
        public static string Enrollment_Warning_BluetoothNotConnected {
            get {
                return ResourceManager.GetString("Enrollment_Warning_BluetoothNotConnected", resourceCulture);
            }
        }
        
        public static string Enrollment_Warning_BluetoothOff {
            get {
                return ResourceManager.GetString("Enrollment_Warning_BluetoothOff", resourceCulture);
            }
        }
        
        public static string Settings_DisplayName {
            get {
                return ResourceManager.GetString("Settings_DisplayName", resourceCulture);
            }
        }
        
        public static string Settings_Message_Restored {
            get {
                return ResourceManager.GetString("Settings_Message_Restored", resourceCulture);
            }
        }
        
        public static string Settings_Message_Saved {
            get {
                return ResourceManager.GetString("Settings_Message_Saved", resourceCulture);
            }
        }
        
        public static string Settings_Text_BluetoothProximity {
            get {
                return ResourceManager.GetString("Settings_Text_BluetoothProximity", resourceCulture);
            }
        }
        
        public static string Settings_Text_Description {
            get {
                return ResourceManager.GetString("Settings_Text_Description", resourceCulture);
            }
        }
        
        public static string Settings_Text_SilentAuthentication {
            get {
                return ResourceManager.GetString("Settings_Text_SilentAuthentication", resourceCulture);
            }
        }
    }
}
