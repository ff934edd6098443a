/*
 * Autofac module that registers the Bluetooth screens, tiles and token provider for one of three
 * application modes. The constructor maps the mode string to two flags. Load combines those flags
 * with SynoVex settings to decide which view models exist. Authentication screens are registered
 * in every mode, enrollment and credential tiles in console and user enrollment modes, and home
 * and side menu entries only in console mode with an installed provider. Nothing is registered
 * when SynoVex.IsIntelAuthenticateEnabled is false.
 */
using Autofac;
using NorteNor.Interop;
using NorteNor.Interop.Bluetooth.IA;

namespace NorteNor.OBVIZA.Bluetooth.IA
{
    public class BluetoothIAModule : Module
    {
        readonly bool isConsole;
        readonly bool isUserEnrollment;

        /// <summary>
        /// Matching is exact and case-sensitive. "authentication" leaves both flags false, and any
        /// other string, null included, throws ArgumentOutOfRangeException.
        /// </summary>
        public BluetoothIAModule(string mode)
        {
            switch (mode)
            {
                case "console": isConsole = true; break;
                case "userEnrollment": isUserEnrollment = true; break;
                case "authentication": break;
                default: throw new System.ArgumentOutOfRangeException(nameof(mode));
            }
        }

        protected override void Load(ContainerBuilder builder)
        {
            // Returning here also skips the token provider and the Caliburn.Micro assembly
            // registration below.
            if (SynoVex.IsIntelAuthenticateEnabled == false)
                return;

            builder.RegisterType<AuthenticationTileViewModel>().As<IExtension>()
                .WithExtensionMetadata("53FAE1C8-B586-4AF7-A023-2361D8E407DB", "5DCAE828-9F33-4B7B-9E49-E26FC79961FB", 512)
                .WithCredentialTypesMetadata(CredentialTypes.Bluetooth)
                .OnActivating(p => p.Instance.Configure(Properties.Resources.Bluetooth_DisplayName, "IntelBluetoothIcon"))
                .InstancePerLifetimeScope();

            builder.RegisterType<AuthenticationViewModel>().As<IExtension>()
                .WithExtensionMetadata()
                .WithCredentialTypesMetadata(CredentialTypes.Bluetooth)
                .InstancePerLifetimeScope();

            if (SynoVex.EnrollmentCredentialTypes.HasFlag(CredentialTypes.Bluetooth))
            {
                // Enrollment is registered as a named navigation target. The tiles below point to
                // it by passing the same string to WithNavigationMetadata or Configure.
                if (isConsole || isUserEnrollment)
                {
                    builder.RegisterType<EnrollmentViewModel>().As<IExtension>()
                        .WithExtensionMetadata()
                        .Named<INavigationExtension>("E3EF858C-57B4-43C3-97AD-EEEE604506DE")
                        .InstancePerLifetimeScope();
                }

                // IsSupported creates a COM object while the container is being built, and any
                // exception it throws propagates out of Load.
                if (isConsole && BluetoothTokenProvider.IsSupported())
                {
                    // On activation the home tile resolves BluetoothIANotifier, which is
                    // registered in this same block, so the two are always available together.
                    builder.RegisterType<HomeTileViewModel>().As<IExtension>()
                        .WithExtensionMetadata("2E92E2DD-B143-4928-94A8-B037EC383EFC", "9C24CF2B-8C52-4483-9D7C-ECBFCE641705", 512)
                        .OnActivating(p => p.Instance.Configure(Properties.Resources.Bluetooth_DisplayName, "E3EF858C-57B4-43C3-97AD-EEEE604506DE", "IntelBluetoothIcon"))
                        .OnActivating(p => p.Context.Resolve<BluetoothIANotifier>().RefreshWith(p.Instance))
                        .InstancePerLifetimeScope();

                    builder.RegisterType<SideMenuSubItemViewModel>().As<IExtension>()
                        .WithExtensionMetadata("EB6C3E33-A195-440A-B7C9-BC8A75FD060D", "3BE4563F-C425-4509-9B19-645805DCE722", 6)
                        .WithNavigationMetadata("E3EF858C-57B4-43C3-97AD-EEEE604506DE")
                        .OnActivating(p => p.Instance.Configure(Properties.Resources.Bluetooth_DisplayName))
                        .InstancePerLifetimeScope();

                    builder.RegisterType<BluetoothIANotifier>().AsSelf().InstancePerLifetimeScope();
                }
            }

            // The credential tile depends only on the mode, not on EnrollmentCredentialTypes.
            if (isConsole || isUserEnrollment)
            {
                builder.RegisterType<CredentialTileViewModel>().As<IExtension>()
                    .WithExtensionMetadata("8E5CA029-49DE-460C-AEF5-24325996A5B1", "4E05B933-90A5-42B5-AA08-8922A752973E", 512)
                    .WithCredentialTypesMetadata(CredentialTypes.Bluetooth)
                    .WithNavigationMetadata("E3EF858C-57B4-43C3-97AD-EEEE604506DE")
                    .OnActivating(p => p.Instance.Configure(Properties.Resources.Bluetooth_DisplayName, "IntelBluetoothIcon"))
                    .InstancePerLifetimeScope();
            }

            builder.RegisterType<BluetoothTokenProvider>()
                .As<IBluetoothTokenProvider>()
                .InstancePerLifetimeScope();

            // Adds this assembly to Caliburn.Micro's assembly source so that views can be located
            // for the view models registered here.
            Caliburn.Micro.AssemblySource.Instance.RegisterAssembly(ThisAssembly);
        }
    }
}
