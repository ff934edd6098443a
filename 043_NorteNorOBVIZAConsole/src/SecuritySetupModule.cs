/*
 * Registers the security-setup screens with Autofac as IExtension components carrying extension
 * metadata, so parent screens can gather their children by GUID. SecuritySetupViewModel is one
 * shared instance reachable under two navigation names. On activation it receives every extension
 * whose ParentId is F06BF41A…, sorted by Order. Four ReviewGroupViewModel registrations share one
 * parent and differ only in id, order, description and children. Authentication services are
 * registered last.
 */
using Autofac;
using NorteNor.OBVIZA.Authentication;
using NorteNor.OBVIZA.Console.Extensions;
using NorteNor.OBVIZA.Console.SecuritySetup;
using NorteNor.Interop.Password;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorteNor.OBVIZA.Console
{
	public class SecuritySetupModule : Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			// Configure runs in OnActivating, before the instance is handed out. Children arrive
			// as Lazy values, so each child is only built when its Value is read.
			builder.RegisterType<SecuritySetupViewModel>()
				.As<IExtension>()
				.WithExtensionMetadata()
				.Named<INavigationExtension>("E0FAF2AE-1F8F-4866-B98A-417D2BB41331")
				.Named<INavigationExtension>("4247C9E4-305F-4B01-BA31-8AF672626FFF")
				.OnActivating(p => p.Instance.Configure(p.Context.Resolve<IEnumerable<Lazy<IExtension, ExtensionMetadata>>>().Where(t => t.Metadata.ParentId == "F06BF41A-882D-42B5-9C30-8948F62555F3").OrderBy(t => t.Metadata.Order)))
				.SingleInstance();

			// Resolutions within one lifetime scope share an instance; another scope gets its own.
			builder.RegisterType<WelcomeViewModel>()
				.As<IExtension>()
				.WithExtensionMetadata()
				.InstancePerLifetimeScope();

			builder.RegisterType<ReviewViewModel>()
				.As<IExtension>()
				.WithExtensionMetadata()
				.InstancePerLifetimeScope();

			// Orders 100, 200, 300 and 400 put the groups in this sequence under parent 658ADCFA…,
			// so a group given order 150 would fall between the first two.
			builder.RegisterType<ReviewGroupViewModel>()
				.As<IExtension>()
				.WithExtensionMetadata("AAE60FB3-CDEF-45D4-ACAE-BD007E0971D9", "658ADCFA-EBAD-41C5-A800-CF68483829F6", 100)
				.OnActivating(p => p.Instance.Configure(Properties.Resources.SecuritySetup_Review_AuthenticationOptions_Description, p.Context.GetChildrenExtensions("AAE60FB3-CDEF-45D4-ACAE-BD007E0971D9")))
				.InstancePerLifetimeScope();

			builder.RegisterType<ReviewGroupViewModel>()
				.As<IExtension>()
				.WithExtensionMetadata("A3C6B257-4E76-486D-BAEE-CA159AFFF04D", "658ADCFA-EBAD-41C5-A800-CF68483829F6", 200)
				.OnActivating(p => p.Instance.Configure(Properties.Resources.SecuritySetup_Review_RecoveryOptions_Description, p.Context.GetChildrenExtensions("A3C6B257-4E76-486D-BAEE-CA159AFFF04D")))
				.InstancePerLifetimeScope();

			builder.RegisterType<ReviewGroupViewModel>()
				.As<IExtension>()
				.WithExtensionMetadata("60EF9BA4-17D8-4C24-9E9D-662E6DE5C19D", "658ADCFA-EBAD-41C5-A800-CF68483829F6", 300)
				.OnActivating(p => p.Instance.Configure(Properties.Resources.SecuritySetup_Review_IdentitySecurityOptions_Description, p.Context.GetChildrenExtensions("60EF9BA4-17D8-4C24-9E9D-662E6DE5C19D")))
				.InstancePerLifetimeScope();

			builder.RegisterType<ReviewGroupViewModel>()
				.As<IExtension>()
				.WithExtensionMetadata("BB2E9805-66DE-4592-83FE-D16484B7A08A", "658ADCFA-EBAD-41C5-A800-CF68483829F6", 400)
				.OnActivating(p => p.Instance.Configure(Properties.Resources.SecuritySetup_Review_SecurityOptions_Description, p.Context.GetChildrenExtensions("BB2E9805-66DE-4592-83FE-D16484B7A08A")))
				.InstancePerLifetimeScope();

			builder.RegisterType<PasswordReviewTileViewModel>()
				.As<IExtension>()
				.WithExtensionMetadata()
				.InstancePerLifetimeScope();

			// AuthenticationManager is one container-wide instance, while each lifetime scope
			// builds its own PasswordTokenProvider.
			builder.RegisterType<AuthenticationManager>().As<IAuthenticationManager>().SingleInstance();

			// Initialize runs after activation, before the provider reaches whoever resolved it.
			builder.RegisterType<PasswordTokenProvider>().As<IPasswordTokenProvider>().OnActivated(p => p.Instance.Initialize()).InstancePerLifetimeScope();
		}
	}
}
