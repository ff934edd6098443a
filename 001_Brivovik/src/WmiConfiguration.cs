using System.Management.Instrumentation;

// The WMI namespace the providers register in. They run as LocalSystem: they write the policy
// folder and HKEY_LOCAL_MACHINE.
[assembly: WmiConfiguration(@"root\Brivovik", HostingModel = ManagementHostingModel.LocalSystem)]
