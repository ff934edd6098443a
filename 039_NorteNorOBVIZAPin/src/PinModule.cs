/*
 * Autofac module that registers the PIN credential's view models and services for one of three
 * modes chosen at construction. The constructor only sets two flags, and Load reads them together
 * with SynoVex settings to decide which registrations happen. The authentication tile,
 * authentication view model and token provider are registered in every mode. Enrollment screens
 * come only in console or userEnrollment mode and only when SynoVex.EnrollmentCredentialTypes
 * includes Pin. The home tile, side menu item, settings, notifier and elevation moniker come only
 * in console mode. Finally the assembly is handed to Caliburn.Micro's AssemblySource so views can
 * be located for these view models.
 */
using System;
using Autofac;
using Caliburn.Micro;
using NorteNor.OBVIZA.Pin.Properties;
using NorteNor.Interop;
using NorteNor.Interop.Core;
using NorteNor.Interop.Pin;
using NorteNor.Interop.Pin.Abstractions;

namespace NorteNor.OBVIZA.Pin
{
    public class PinModule : Module
    {
        /// <summary>
        /// Set only by the constructor; when both flags stay false the module is in authentication
        /// mode.
        /// </summary>
        private readonly bool isConsole;
        private readonly bool isUserEnrollment;

        /// <summary>
        /// Accepts only the three listed strings; any other value, null included, falls to the
        /// default branch and throws ArgumentOutOfRangeException.
        /// </summary>
        public PinModule(string mode)
        {
            switch (mode)
            {
                case "console":
                    isConsole = true;
                    break;
                case "userEnrollment":
                    isUserEnrollment = true;
                    break;
                case "authentication":
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode));
            }
        }

        protected override void Load(ContainerBuilder builder)
        {
            // When SynoVex.IsIntelAuthenticateEnabled is true, this module registers
            // nothing: no tiles, token provider, policy or view assembly.
            if (SynoVex.IsIntelAuthenticateEnabled)
            {
                return;
            }
            builder.Register(p => new AuthenticationTileViewModel(p.Resolve<INavigationManager>())).As<IExtension>()
                .WithExtensionMetadata("EA01AEF4-DD2D-482E-BD8D-D0B8A4143FB0", "5DCAE828-9F33-4B7B-9E49-E26FC79961FB", int.MaxValue)
                .WithCredentialTypesMetadata(CredentialTypes.Pin)
                .OnActivating(p => p.Instance.Configure(Resources.Pin_DisplayName, "PinIcon"))
                .InstancePerLifetimeScope();

            // The IPinTokenProvider it needs is registered further down; order inside Load is
            // irrelevant because dependencies are resolved only when the view model is activated.
            builder.Register(p => new AuthenticationViewModel(
                     p.Resolve<IPinTokenProvider>(),
                     p.Resolve<IUserOperationFactory>(),
                     p.Resolve<IAuthenticationState>(),
                     p.Resolve<IBusyManager>())).As<IExtension>()
                .WithExtensionMetadata()
                .WithCredentialTypesMetadata(CredentialTypes.Pin)
                .InstancePerLifetimeScope();

            // Enrollment
            if (SynoVex.EnrollmentCredentialTypes.HasFlag(CredentialTypes.Pin))
            {
                if (isConsole || isUserEnrollment)
                {
                    // The child lookup uses the same id string as the first metadata argument
                    // here.
                    builder.RegisterType<TabScreenViewModel>().As<IExtension>()
                        .WithExtensionMetadata("731FBD9F-64BE-4167-BD87-D018A7D7D417", "F06BF41A-882D-42B5-9C30-8948F62555F3", 0)
                        .OnActivating(p => p.Instance.Configure(
                            Resources.Pin_DisplayName,
                            p.Context.GetChildrenExtensions("731FBD9F-64BE-4167-BD87-D018A7D7D417")))
                        .InstancePerLifetimeScope();

                    // Registered under the navigation id that the home tile, side menu item and
                    // credential tile below point to.
                    builder.RegisterType<EnrollmentViewModel>().As<IExtension>()
                        .WithExtensionMetadata()
                        .Named<INavigationExtension>("80D9D31D-8AA7-4D15-950B-102F4C5863A1")
                        .InstancePerLifetimeScope();
                }

                if (isConsole)
                {
                    // The two OnActivating handlers run in the order they are added, so the tile
                    // is configured before PinNotifier refreshes it; PinNotifier is registered
                    // only in this console block.
                    builder.RegisterType<HomeTileViewModel>().As<IExtension>()
                        .WithExtensionMetadata("B7AD19E7-C261-4610-AD24-496E92B8D515", "E5A9EB52-2CBE-495A-AC87-0CED6791425D", 128)
                        .OnActivating(p => p.Instance.Configure(Resources.Pin_DisplayName, "80D9D31D-8AA7-4D15-950B-102F4C5863A1", "PinIcon"))
                        .OnActivating(p => p.Context.Resolve<PinNotifier>().RefreshWith(p.Instance))
                        .InstancePerLifetimeScope();

                    builder.RegisterType<SideMenuSubItemViewModel>().As<IExtension>()
                        .WithExtensionMetadata("81B1146E-488D-4484-AE7D-4D7C13E2443E", "8D5F990F-F8E6-4544-9C7B-C2D8CD275721", 4)
                        .WithNavigationMetadata("80D9D31D-8AA7-4D15-950B-102F4C5863A1")
                        .OnActivating(p => p.Instance.Configure(Resources.Pin_DisplayName))
                        .InstancePerLifetimeScope();

                    builder.RegisterType<SettingsViewModel>().As<IExtension>()
                        .Named<INavigationExtension>("C1A30DCC-796B-4A7E-A1C5-6C306F0E0676")
                        .WithExtensionMetadata()
                        .InstancePerLifetimeScope();

                    builder.RegisterType<PinNotifier>()
                        .AsSelf()
                        .InstancePerLifetimeScope();

                    // InstancePerDependency gives each resolution its own moniker instead of
                    // sharing one per scope.
                    builder.RegisterType<ElevationMoniker<IPinElevatedSettings, PinElevatedSettings>>().As<IElevationMoniker<IPinElevatedSettings>>().InstancePerDependency();
                }
            }

            // Registered without the EnrollmentCredentialTypes check that guards the enrollment
            // view model it navigates to.
            if (isConsole || isUserEnrollment)
            {
                builder.RegisterType<CredentialTileViewModel>().As<IExtension>()
                    .WithExtensionMetadata("2A752B62-FC1B-489A-B0C1-72E206746B0F", "4E05B933-90A5-42B5-AA08-8922A752973E", int.MaxValue)
                    .WithCredentialTypesMetadata(CredentialTypes.Pin)
                    .WithNavigationMetadata("80D9D31D-8AA7-4D15-950B-102F4C5863A1")
                    .OnActivating(p => p.Instance.Configure(Resources.Pin_DisplayName, "PinIcon"))
                    .InstancePerLifetimeScope();
            }

            // Authentication
            PolicyRegistrationExtension.RegisterPolicyPin(DPEnvironment.DPApiCore);

            // Initialize runs once when the provider is first activated in a lifetime scope, and
            // that instance is then reused within the scope.
            builder.Register(p => new PinTokenProvider())
                .As<IPinTokenProvider>()
                .OnActivating(p => p.Instance.Initialize())
                .InstancePerLifetimeScope();


            PolicyRegistrationExtension.RegisterPolicyPin(DPEnvironment.DPApiCore);

            // ThisAssembly is the assembly holding this module.
            AssemblySource.Instance.RegisterAssembly(ThisAssembly);
        }
    }
}
