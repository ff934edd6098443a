/*
 * Declares one parameterless COM event delegate, matched by TypeIdentifier scope GUID and name.
 */
using System.Runtime.InteropServices;
namespace PrireVia
{
	[global::System.Runtime.InteropServices.TypeIdentifier("2CD5D283-FDDB-46FE-AB19-1730E476DCBD", "PrireVia._IDpImporterEvents_OnPasswordRequestedEventHandler")]
	public delegate void _IDpImporterEvents_OnPasswordRequestedEventHandler();
}
