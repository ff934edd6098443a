/*
 * Defines assertions over the process assembly and all loaded assemblies. Six checks (trust, full
 * trust, debug, same user, admin user, all) each come in three forms: Assert, TryAssert returning
 * bool, and Kill.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Reflection;


namespace AlleLio.GalraRo
{
	[ComVisible(false)]
	public interface IPtTrust
	{
		CPTAssembly ProcessAssembly{get;}
		Dictionary<Assembly, CPTAssembly> AllAssemblies{get;}

		void AssertTrust();
		void AssertFullTrust();
		void AssertDebug();
		void AssertIsSameUser();
		void AssertIsAdminUser();
		void AssertAll();

		bool TryAssertTrust();
		bool TryAssertFullTrust();
		bool TryAssertDebug();
		bool TryAssertIsSameUser();
		bool TryAssertIsAdminUser();
		bool TryAssertAll();

		void KillTrust();
		void KillFullTrust();
		void KillDebug();
		void KillIsSameUser();
		void KillIsAdminUser();
		void KillAll();

	}
}
