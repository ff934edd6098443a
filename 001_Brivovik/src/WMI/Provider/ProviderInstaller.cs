/*
 * Installer that registers the assembly's WMI schema. RunInstaller(true) lets installer tools pick
 * it up, and OnCommitting defers to the base class.
 */
namespace Brivovik.WMI.Provider {
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.ComponentModel;
using System.Management;
using System.Management.Instrumentation;

[RunInstaller(true)]
public class ProviderInstaller : DefaultManagementInstaller
{
    protected override void OnCommitting(IDictionary savedState)
    {
        base.OnCommitting(savedState);
    }
}
}
