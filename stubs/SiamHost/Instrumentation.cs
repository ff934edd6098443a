// Stand-in for the WMI provider extensions (System.Management.Instrumentation, in .NET Framework's
// System.Core and System.Management.Instrumentation), which Mono lacks: the attributes and the
// installer base that 001/036's providers use, plain. It is compiled into the provider's assembly,
// where it takes the place of System.Core's copies of these types.
using System.Configuration.Install;

namespace System.Management.Instrumentation
{
    public enum ManagementHostingModel { Decoupled, NetworkService, LocalService, LocalSystem }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class WmiConfigurationAttribute : Attribute
    {
        public WmiConfigurationAttribute(string scope) { Scope = scope; }
        public string Scope { get; }
        public ManagementHostingModel HostingModel { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ManagementEntityAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Singleton { get; set; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class ManagementQualifierAttribute : Attribute
    {
        public ManagementQualifierAttribute(string name) { Name = name; }
        public string Name { get; }
        public object Value { get; set; }
    }

    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method)]
    public sealed class ManagementBindAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ManagementRemoveAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ManagementCommitAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ManagementTaskAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method)]
    public sealed class ManagementProbeAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method)]
    public sealed class ManagementConfigurationAttribute : Attribute { }

    public class DefaultManagementInstaller : Installer { }
}
