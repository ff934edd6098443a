/*
 * Declares the minimal IDispatch COM contract for a workstation identifier, which can be set as a
 * Guid or through a string form.
 */
using System;
using System.Runtime.InteropServices;
namespace CYLEDEX
{
	#region INTERFACE IWorkstationID
	/// <SUMMARY>
	/// Interface to manipulate the WorkstationID class
	/// </SUMMARY>
	[Guid("25F00007-2C21-42a1-A4A3-A3F69B8C28E4")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComVisible(true)]
	public interface IWorkstationID : IIdentifiable
	{
		Guid	ID	{ get; set; }
		String	GetStringID();
		Int32	SetStringID( String szID );
	}
	#endregion
}
