/*
 * Declares the IDispatch COM contract for a workstation's timing record: three read-only Int64
 * times for the last assignment, connection and refresh, keyed by ID.
 */
using System;
using System.Runtime.InteropServices;
namespace CYLEDEX
{
	#region INTERFACE IWorkstationStatuses
	/// <SUMMARY>
	/// Interface to manipulate the WorkstationStatuses class
	/// </SUMMARY>
	[Guid("30D36A37-139E-48c6-8050-48AC8D346A3A")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComVisible(true)]
	public interface IWorkstationStatuses : IWorkstationID,IIdentifiable
	{
		Guid	ID	{ get; set; }
		Int64	GetLastAssigned();
		Int64	GetLastConnected();
		Int64	GetLastRefreshed();
	}
	#endregion
}
