using System;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
namespace CYLEDEX
{
	#region Data Interface Spec ENUMERATIONS

	/// <SUMMARY>
	/// Status results of Product Activation 
	/// </SUMMARY>
	[Flags]
	[DataContract]
	[ComVisible(true)]
	public enum ProductActivationStatus : int
	{
		/// <SUMMARY>
		/// None
		/// </SUMMARY>
		[EnumMember]
		None			= 0,
		/// <SUMMARY>
		/// OK
		/// </SUMMARY>
		[EnumMember]
		OK				= 1,
		/// <SUMMARY>
		/// Expired
		/// </SUMMARY>
		[EnumMember]
		Expired			= 2,
		/// <SUMMARY>
		/// Clock Back
		/// </SUMMARY>
		[EnumMember]
		ClockBack		= 4,
		/// <SUMMARY>
		/// Void
		/// </SUMMARY>
		[EnumMember]
		Void			= 8,
		/// <SUMMARY>
		/// Config Failure
		/// </SUMMARY>
		[EnumMember]
		ConfigFailure	= 16,
	}
	/// <SUMMARY>
	/// Lock Status of a Workstation
	/// </SUMMARY>
	[DataContract]
	[ComVisible(true)]
	public enum WorkstationLockStatus : int
	{
		/// <SUMMARY>
		/// Workstation is not locked
		/// </SUMMARY>
		[EnumMember]
		Unlocked		= 0,
		/// <SUMMARY>
		/// Workstation is marked to be locked at the next login
		/// </SUMMARY>
		[EnumMember]
		LockPending		= 1,
		/// <SUMMARY>
		/// Workstation is locked
		/// </SUMMARY>
		[EnumMember]
		Locked			= 2,
		/// <SUMMARY>
		/// Workstation is marked to be unlocked at the next login
		/// </SUMMARY>
		[EnumMember]
		UnlockPending	= 3,
	}
	#endregion
}
