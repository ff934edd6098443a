using System;
using System.Linq;
using System.Runtime.InteropServices;
namespace CYLEDEX
{
	#region INTERFACE IUserEnumSpec
	/// <SUMMARY>
	/// Interface to manipulate the UserEnumSpec class
	/// </SUMMARY>
	[Guid("63B96C81-3134-44b4-8C35-BAAED0BAC672")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComVisible(true)]
	public interface IUserEnumSpec : IEnumSpec
	{
		///<SUMMARY>
		/// Records to return from a SERVER request.
		///</SUMMARY>
		EnumRange			Records	{ get; set; }
		///<SUMMARY>
		/// whether result of the SERVER request should be sorted in ascending order.  If false, results are sorted in descending order.
		///</SUMMARY>
		Boolean				SortAscending	{ get; set; }
		///<SUMMARY>
		/// Count of available records returned by the SERVER request.
		///</SUMMARY>
		Int32				TotalCount	{ get; }
		///<SUMMARY>
		/// Will filter by WS, if a valid WS GUID has been assigned.  Use Empty GUID as the filter to stop filtering.
		///</SUMMARY>
		WorkstationID		EnumByWS	{ get; set; }
		///<SUMMARY>
		/// Will filter by GROUP, if a valid GROUP GUID has been assigned.  Use Empty GUID as the filter to stop filtering.
		///</SUMMARY>
		GroupID				EnumByGroup	{ get; set; }
	}
	#endregion

}
