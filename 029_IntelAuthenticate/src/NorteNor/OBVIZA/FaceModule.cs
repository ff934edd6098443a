/*
 * An Autofac module that registers the face plugin's view models as IExtension only when the
 * native MFA library loads and the policy check returns 0. On any failure, Load returns before
 * registering anything, so the plugin adds nothing to the container. When the checks pass, it
 * registers the enrollment page, home tile, side menu item, authentication and credential tiles, a
 * second authentication tile and AuthViewModel, each per lifetime scope. Finally it adds this
 * assembly to Caliburn.Micro's AssemblySource so views can be located for these view models.
 */
using Autofac;
using NorteNor.Interop;
using Intel.Authenticate.Face;
using Intel.Authenticate.Face.ExternalCalls;
using System;
using System.Windows.Media;

namespace NorteNor.OBVIZA
{
	public class FaceModule : Module
	{
		/// <summary>
		/// Path markup parsed once into a shared Geometry, which the home, authentication and
		/// credential tiles use as their icon.
		/// </summary>
		public static readonly Geometry FACE_ICON = Geometry.Parse("M24,28.85A20.4,20.4,0,0,1,44.29,47.6h2.23A22.69,22.69,0,0,0,29.29,27.3L28.09,27l1.13-.47a13.6,13.6,0,1,0-10.46,0L19.9,27l-1.2.29A22.69,22.69,0,0,0,1.48,47.6H3.71A20.4,20.4,0,0,1,24,28.85ZM12.68,14A11.32,11.32,0,1,1,24,25.32,11.34,11.34,0,0,1,12.68,14Z");

		private const string FACE_TILE = "Face.Tile";
		private const string FACE_DISPLAY_NAME = "Face";
		/// <summary>
		/// This page id links the home tile, side menu item and credential tile to the same
		/// navigation target.
		/// </summary>
		private const string FACE_NAVIGATETOPAGEID = "Face.Page";
		private const string FACE_MENUID = "Face.Menu";

		protected override void Load(ContainerBuilder builder)
		{
			//Note : Don't load the plugin if ia is not installed.
			InteropHelper interopHelper = new InteropHelper();
			// Every exception, MfaApiFailure or otherwise, ends Load quietly with no
			// registrations.
			try {
				if (!interopHelper.LoadMfaLibrary()) {
					return;
				}

				// Creates the auth engine (a COM class, here its .NET stand-in) so its raw handle
				// can be passed to the policy check.
				RenvaRa.AuthEngine authEngine = new RenvaRa.AuthEngine(); // CLSID 89E0E724-E8DB-4C86-8028-8488C0B431A4
				// The raw handle is widened to long before becoming an IntPtr. Any nonzero result
				// is treated as the policy not being installed.
				uint code = interopHelper.CheckPolicyIsInstalledEx((IntPtr)(long)authEngine.RawMfaHandle);
				if (code != 0) {
					return;
				}
			}
			catch (MfaApiFailure) { return; }
			catch (Exception) { return; }
			//Note : Enrollment Page
			builder.RegisterType<IntelFaceEnrollmentPageViewModel>().As<IExtension>().WithExtensionMetadata().InstancePerLifetimeScope();
			//Note: Home Page Tile
			builder.RegisterType<HomeTileViewModel>().As<IExtension>().WithExtensionMetadata(FACE_TILE, "9C24CF2B-8C52-4483-9D7C-ECBFCE641705", 10).OnActivating(p => {
					// OnActivating configures each resolved instance with its display name,
					// navigation target and icon before the instance is handed out.
					p.Instance.Configure(FACE_DISPLAY_NAME, FACE_NAVIGATETOPAGEID, FACE_ICON);
			}).InstancePerLifetimeScope();
			//Note : Enrollment Page : Sidemenu
			builder.RegisterType<SideMenuSubItemViewModel>().As<IExtension>().WithExtensionMetadata(FACE_MENUID, "3BE4563F-C425-4509-9B19-645805DCE722", 10).WithNavigationMetadata(FACE_NAVIGATETOPAGEID).OnActivating(p => {
					p.Instance.Configure(FACE_DISPLAY_NAME);
			}).InstancePerLifetimeScope();
			//Note : Authentication Page Tile
			builder.RegisterType<AuthenticationTileViewModel>().As<IExtension>().WithExtensionMetadata(FACE_TILE, "5DCAE828-9F33-4B7B-9E49-E26FC79961FB", 10).WithCredentialTypesMetadata(CredentialTypes.CredentialType4).OnActivating(p => {
					p.Instance.Configure(FACE_DISPLAY_NAME, FACE_ICON);
			}).InstancePerLifetimeScope();
			//Note : Authentication Page Tile : Credential Page
			builder.RegisterType<CredentialTileViewModel>().As<IExtension>().WithExtensionMetadata(FACE_TILE, "4E05B933-90A5-42B5-AA08-8922A752973E", 10).WithCredentialTypesMetadata(CredentialTypes.CredentialType4).WithNavigationMetadata(FACE_NAVIGATETOPAGEID).OnActivating(p => {
					p.Instance.Configure(FACE_DISPLAY_NAME, FACE_ICON);
			}).InstancePerLifetimeScope();
			//Note : OBVIZA ENGINE
			builder.RegisterType<AuthenticationTileViewModel>().As<IExtension>().WithExtensionMetadata("EA01AEF4-DD2D-482E-BD8D-D0B8A4143FB0", "5DCAE828-9F33-4B7B-9E49-E26FC79961FB", 9999).WithCredentialTypesMetadata(CredentialTypes.CredentialType4).OnActivating(p => {
					// This second AuthenticationTileViewModel registration differs only in
					// metadata: the key shared with AuthViewModel's Extension attribute, and order
					// 9999.
					p.Instance.Configure(FACE_DISPLAY_NAME, FACE_ICON);
			}).InstancePerLifetimeScope();
			//Note : OBVIZA ENGINE
			builder.RegisterType<AuthViewModel>().As<IExtension>().WithExtensionMetadata().WithCredentialTypesMetadata(CredentialTypes.CredentialType4).InstancePerLifetimeScope();

			// Runs only after both checks pass, letting Caliburn.Micro find views such as AuthView
			// for AuthViewModel in this assembly.
			AssemblySourceExtensions.RegisterAssembly(Caliburn.Micro.AssemblySource.Instance, ThisAssembly);
		}
	}
}
