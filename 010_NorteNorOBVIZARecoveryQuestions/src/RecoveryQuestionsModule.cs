/*
 * Registers recovery-question screens, tiles and services in an Autofac container, picking them by
 * the mode string given to the constructor. The constructor sets exactly one of three flags, and
 * Load reads them to decide which registrations to add. The tab screen, enrollment page, home
 * tile, side menu item, settings page and notifier also need Password among the enrollment
 * credential types. The provider, the policy registration and the Caliburn.Micro assembly
 * registration happen in every mode.
 */
#region using

using System;
using Autofac;
using Caliburn.Micro;
using NorteNor.Interop;
using NorteNor.Interop.RecoveryQuestions;
using NorteNor.OBVIZA.Framework;
using NorteNor.Interop.Core;

#endregion

namespace NorteNor.OBVIZA.RecoveryQuestions
{
	public class RecoveryQuestionsModule : Module
	{
		/// <summary>
		/// After construction exactly one of these three flags is true, because any other mode
		/// throws.
		/// </summary>
		readonly bool isConsole;
		readonly bool isUserEnrollment;
		readonly bool isSecuritySetup;

		public RecoveryQuestionsModule (string mode)
		{
			switch(mode)
			{
				case "console": isConsole = true; break;
				case "userEnrollment": isUserEnrollment = true; break;
				case "securitySetup": isSecuritySetup = true; break;
				// A C# string switch is case-sensitive, so "Console" matches no case and throws;
				// no module is created.
				default: throw new ArgumentOutOfRangeException("mode");
			}
		}

		protected override void Load (ContainerBuilder builder)
		{
			if(isSecuritySetup)
			{
				// In security-setup mode the enrollment page is configured through
				// ConfigureForSecuritySetup and is not registered under a navigation name.
				builder.RegisterType<EnrollmentPageViewModel>().As<IExtension>().WithExtensionMetadata(
					"9DD640A2-FECF-4945-8D34-9350E8229650", "F06BF41A-882D-42B5-9C30-8948F62555F3", 100)
					.OnActivating(p => p.Instance.ConfigureForSecuritySetup()).InstancePerLifetimeScope();
			
				builder.RegisterType<SecuritySetupReviewViewModel>().As<IExtension>().WithExtensionMetadata()
					.InstancePerLifetimeScope();
			}
			// When Password is missing, this whole block is skipped, even in console mode. The
			// credential tile below is still registered.
			if(SynoVex.EnrollmentCredentialTypes.HasFlag(CredentialTypes.Password))
			{
				if(isConsole || isUserEnrollment)
				{
					// The tab screen's children are looked up by the same identifier that is
					// passed as its first metadata argument.
					builder.RegisterType<TabScreenViewModel>().As<IExtension>().WithExtensionMetadata(
						"60993403-DD19-4885-B6DC-B26A83711405", "F06BF41A-882D-42B5-9C30-8948F62555F3", 0)
						.OnActivating(p => p.Instance.Configure(Properties.Resources.RecoveryQuestions_DisplayName,
							p.Context.GetChildrenExtensions("60993403-DD19-4885-B6DC-B26A83711405")))
						.InstancePerLifetimeScope();

					// The page is registered under this name, and the home tile, side menu item
					// and credential tile all pass the same string as their navigation target.
					builder.RegisterType<EnrollmentPageViewModel>().As<IExtension>().WithExtensionMetadata()
						.Named<INavigationExtension>("9DD640A2-FECF-4945-8D34-9350E8229650")
						.OnActivating(p => p.Instance.ConfigureForConsole()).InstancePerLifetimeScope();
				}
				if(isConsole)
				{
					// The second activating handler hands the new tile to the notifier registered
					// below.
					builder.RegisterType<HomeTileViewModel>().As<IExtension>().WithExtensionMetadata(
						"71A31038-15E2-45E3-B2A5-C4F263001E42", "E5A9EB52-2CBE-495A-AC87-0CED6791425D", 8)
						.OnActivating(p => p.Instance.Configure(Properties.Resources.RecoveryQuestions_DisplayName,
							"9DD640A2-FECF-4945-8D34-9350E8229650", "SpareKeyIcon"))
						.OnActivating(p => p.Context.Resolve<RecoveryQuestionsNotifier>().RefreshWith(p.Instance))
						.InstancePerLifetimeScope();

					builder.RegisterType<SideMenuSubItemViewModel>().As<IExtension>().WithExtensionMetadata(
						"76B20C9B-679A-4A45-ACCD-7E792BDDDF0F", "8D5F990F-F8E6-4544-9C7B-C2D8CD275721", 2)
						.WithNavigationMetadata("9DD640A2-FECF-4945-8D34-9350E8229650")
						.OnActivating(p => p.Instance.Configure(Properties.Resources.RecoveryQuestions_DisplayName))
						.InstancePerLifetimeScope();

					builder.RegisterType<SettingsPageViewModel>().As<IExtension>().Named<INavigationExtension>(
						"A6A905F3-1243-468F-8748-24A05079C5C6")
						.WithExtensionMetadata()
						.InstancePerLifetimeScope();

					// There is one notifier per lifetime scope, so each tile activation refreshes
					// the same instance that others in that scope resolve.
					builder.RegisterType<RecoveryQuestionsNotifier>().AsSelf().InstancePerLifetimeScope();
					// Every resolve returns a new moniker.
					builder.RegisterType<ElevationMoniker<IRecoveryQuestionsElevatedSettings, RecoveryQuestionsElevatedSettings>>()
						.As<IElevationMoniker<IRecoveryQuestionsElevatedSettings>>().InstancePerDependency();
				}
			}
			if(isConsole || isUserEnrollment)
			{
				builder.RegisterType<CredentialTileViewModel>().As<IExtension>().WithExtensionMetadata(
					"3556E4A6-F904-4075-B6E5-16DA838917F0", "4E05B933-90A5-42B5-AA08-8922A752973E", 8)
					.WithCredentialTypesMetadata(CredentialTypes.Password)
					.WithNavigationMetadata("9DD640A2-FECF-4945-8D34-9350E8229650")
					.OnActivating(p => p.Instance.Configure(Properties.Resources.RecoveryQuestions_DisplayName, "SpareKeyIcon"))
					.InstancePerLifetimeScope();
			}

			// Initialize runs once per lifetime scope, when the provider is first activated there.
			builder.RegisterType<RecoveryQuestionsProvider>().As<IRecoveryQuestionsProvider>()
				.OnActivating(p => p.Instance.Initialize()).InstancePerLifetimeScope();
            PolicyRegistrationExtension.RegisterPolicyRecoveryQuestions(DPEnvironment.DPApiCore);
			// This lets Caliburn.Micro find views in this assembly, such as EnrollmentPageView,
			// for their view models.
			AssemblySource.Instance.RegisterAssembly(ThisAssembly);
		}
	}
}
