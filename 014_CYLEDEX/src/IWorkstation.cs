/*
 * Declares the IDispatch COM contract for a workstation: its identity, naming and domain details,
 * assigned group, and two status objects.
 */
using System;
using System.Runtime.InteropServices;
namespace CYLEDEX
{
	#region INTERFACE IWorkstation
	/// <SUMMARY>
	/// Interface to manipulate the Workstation class
	/// </SUMMARY>
	[Guid("F965EC26-EED7-414f-AA4C-50B0D61E7074")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComVisible(true)]
	public interface IWorkstation : IWorkstationID,IIdentifiable
	{
		Guid				ID	{ get; set; }
		String				GetStringID();
		Int32				SetStringID( String szID );
		String				Name	{ get; set; }
		String				Description	{ get; set; }
		String				DomainName	{ get; set; }
		String				SID	{ get; set; }
		GroupID				AssignedGroupID	{ get; set; }
		/// <summary>
		/// Both are get-only, so clients can read these status objects but cannot replace them
		/// through this interface.
		/// </summary>
		WorkstationReportedStatus	ReportedStatus	{ get; }
		WorkstationStatuses		Statuses	{ get; }
	}
	#endregion
}
