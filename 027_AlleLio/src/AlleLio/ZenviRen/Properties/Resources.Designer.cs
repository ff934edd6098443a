namespace AlleLio.ZenviRen.Properties {

    /// <summary>
    /// XML templates of the host services (Resources.resx beside this file).
    /// </summary>
    public class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("AlleLio.ZenviRen.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        public static string Default_DPMSetAllPoliciesInput {
            get { return ResourceManager.GetString("Default_DPMSetAllPoliciesInput"); }
        }

        public static string HPM_GetOutput {
            get { return ResourceManager.GetString("HPM_GetOutput"); }
        }

        public static string HS_GetHostCapabilitiesOutput {
            get { return ResourceManager.GetString("HS_GetHostCapabilitiesOutput"); }
        }

        public static string HS_GetHostSettingsOutput {
            get { return ResourceManager.GetString("HS_GetHostSettingsOutput"); }
        }

        public static string HS_GetHostStatusOutput {
            get { return ResourceManager.GetString("HS_GetHostStatusOutput"); }
        }

        public static string HS_GetTokenPolicyInfoOutput {
            get { return ResourceManager.GetString("HS_GetTokenPolicyInfoOutput"); }
        }

        public static string PrebootDomainOutput {
            get { return ResourceManager.GetString("PrebootDomainOutput"); }
        }
    }
}
