/*
 * Shows an About screen whose ProductVersion is filled once, when the screen initializes. A
 * branding DLL, whose path comes from the registry, is loaded as a data file to read a product id
 * string resource. That id then picks the registry key holding the version text. When any step
 * yields nothing, the version falls back to an empty Version.
 */
using Caliburn.Micro;
using NorteNor.OBVIZA.Console.Properties;
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace NorteNor.OBVIZA.Console
{
	/// <summary>
	/// The second GUID is the same one SecuritySetupModule filters on as ParentId when it collects
	/// the children of SecuritySetupViewModel.
	/// </summary>
	[Extension(TileId, "F06BF41A-882D-42B5-9C30-8948F62555F3")]
	public class AboutPageViewModel : Screen, IExtension
	{
		private const string TileId = "2B262AC8-C81A-4EA0-9F66-75EABE6420BB";

		private IWindowManager windowManager;
		
		public AboutPageViewModel(IWindowManager windowManager)
		{
			this.windowManager = windowManager;

			Ctor();
		}

		public String ProductVersion { get; private set; }

		/// <summary>
		/// Sets the title the Caliburn.Micro screen shows, from localized resources.
		/// </summary>
		private void Ctor()
		{
			DisplayName = Resources.About_DisplayName;
		}

		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
		static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hFile, uint dwFlags);

		[DllImport("kernel32.dll", SetLastError = true)]
		static extern bool FreeLibrary(IntPtr hModule);

		[DllImport("User32.dll", SetLastError = true, CharSet = CharSet.Auto)]
		static extern int LoadString(IntPtr hInstance, uint uID, StringBuilder lpBuffer, int nBufferMax);

		protected override void OnInitialize()
		{
			base.OnInitialize();

			// Computed once, on first activation; when no version is found, new Version() prints
			// as "0.0".
			ProductVersion = LoadProductVersion().ToString();
		}

		private static Version LoadProductVersion()
		{
			var dll = LoadLibraryEx((string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\NorteNor\Branding\Common", "DLLPath", null), IntPtr.Zero, 0x00000002); // LOAD_LIBRARY_AS_DATAFILE

			var buffer = new StringBuilder(256);
			// A missing resource leaves the freshly created buffer empty, which sends the method
			// to the fallback.
			LoadString(dll, 1102, buffer, buffer.Capacity);
			var productId = buffer.ToString();

			// The module is released before the id is used, because only the copied string is
			// needed afterwards.
			FreeLibrary(dll);
			if (!String.IsNullOrEmpty(productId))
			{
				// The id becomes the last key segment, so id X reads the Version value under
				// ...\Products\X.
				var version = (String)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\NorteNor\Products\" + productId, "Version", null);
				if (!String.IsNullOrEmpty(version))
					return Version.Parse(version);
			}

			return new Version();
		}
	}
}
