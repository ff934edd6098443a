using System;
using Autofac;
using Caliburn.Micro;
using NorteNor.Interop;
using NorteNor.OBVIZA.Password.Properties;

namespace NorteNor.OBVIZA.Password {
	/// <summary>
	/// The password credential's plug-in: its sign-in pane and tile in the authentication shell.
	/// </summary>
	public class PasswordModule : Module {
		/// <summary>
		/// The pane is the same in the three modes where a user signs in; any other mode, including
		/// null, throws.
		/// </summary>
		public PasswordModule( string mode ) {
			switch( mode ) {
				case "console":
				case "userEnrollment":
				case "authentication":
					break;
				default:
					throw new ArgumentOutOfRangeException( nameof( mode ) );
			}
		}

		protected override void Load( ContainerBuilder builder ) {
			builder.Register( p => new AuthenticationTileViewModel( p.Resolve<INavigationManager>() ) ).As<IExtension>()
				.WithExtensionMetadata( "EB17C0AB-DC0C-4385-A70A-607F691A9989", "5DCAE828-9F33-4B7B-9E49-E26FC79961FB" )
				.WithCredentialTypesMetadata( CredentialTypes.Password )
				.OnActivating( p => p.Instance.Configure( Resources.Password_DisplayName, "PasswordIcon" ) )
				.InstancePerLifetimeScope();

			builder.RegisterType<PasswordAuthenticationViewModel>().As<IExtension>()
				.WithExtensionMetadata()
				.WithCredentialTypesMetadata( CredentialTypes.Password )
				.InstancePerLifetimeScope();

			// Lets Caliburn.Micro find this assembly's view for the pane.
			AssemblySource.Instance.RegisterAssembly( ThisAssembly );
		}
	}
}
