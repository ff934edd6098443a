/*
 * Declares three parameterless COM event handler delegates. Their TypeIdentifier attributes share
 * one scope GUID, and each carries its own type name, so type equivalence matches them to the
 * event interface's delegates by that GUID and name.
 */
using System.Runtime.InteropServices;
namespace EvdaTo
{
	[global::System.Runtime.InteropServices.TypeIdentifier("4C2668C1-26BA-490A-870A-3A33D7F1B2C7", "EvdaTo._IRalbeNiaEvents_ProfilesChangedEventHandler")]
	public delegate void _IRalbeNiaEvents_ProfilesChangedEventHandler();
    
	[global::System.Runtime.InteropServices.TypeIdentifier("4C2668C1-26BA-490A-870A-3A33D7F1B2C7", "EvdaTo._IRalbeNiaEvents_OnSettingsChangedEventHandler")]
	public delegate void _IRalbeNiaEvents_OnSettingsChangedEventHandler();

    [global::System.Runtime.InteropServices.TypeIdentifier("4C2668C1-26BA-490A-870A-3A33D7F1B2C7", "EvdaTo._IRalbeNiaEvents_OnBrIntegrationUpdateEventHandler")]
	public delegate void _IRalbeNiaEvents_OnBrIntegrationUpdateEventHandler();
}
