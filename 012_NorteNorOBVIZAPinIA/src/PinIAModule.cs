/*
 * Autofac module that registers the Pin screens and tiles for one of three host modes chosen by a
 * string. The constructor turns the mode into two flags. Load registers nothing when
 * SynoVex.IsIntelAuthenticateEnabled is false. Otherwise it adds the authentication tile and
 * screen in every mode, the home tile, side menu item and notifier in console mode, and the
 * enrollment screen and credential tile in console or userEnrollment mode. It then adds the shared
 * provider and puts the assembly into Caliburn.Micro's AssemblySource.
 */
using System;
using Autofac;
using Caliburn.Micro;
using Module = Autofac.Module;


namespace NorteNor.OBVIZA.Pin.IA
{
    public class PinIAModule : Module
    {
        private readonly bool isConsole;
        private readonly bool isUserEnrollment;

        /// <summary>
        /// authentication leaves both flags false; any other string, null included, throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public PinIAModule(string mode)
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
            // When this is false, nothing from this assembly is registered, not even the provider
            // or the AssemblySource entry.
            if (!SynoVex.IsIntelAuthenticateEnabled)
            {
                return;
            }

            // Authentication tile and screen
            builder.RegisterType<AuthenticationTileViewModel>()
                .As<IExtension>()
                .WithExtensionMetadata("6096C994-0B54-4C23-9C76-0B3131F08DC8", "5DCAE828-9F33-4B7B-9E49-E26FC79961FB")
                .WithCredentialTypesMetadata(NorteNor.Interop.CredentialTypes.Pin)
                .OnActivating(p => p.Instance.Configure(Properties.Resources.Pin_DisplayName, "IntelPinIcon"))
                .InstancePerLifetimeScope();

            // One instance per lifetime scope, the same lifetime as the other extension
            // registrations here.
            builder.RegisterType<AuthenticationViewModel>()
                .As<IExtension>()
                .WithExtensionMetadata()
                .WithCredentialTypesMetadata(NorteNor.Interop.CredentialTypes.Pin)
                .InstancePerLifetimeScope();

            // PinIANotifier is registered only in this branch, which is also the only place the
            // home tile that resolves it is registered. Autofac runs OnActivating before
            // OnActivated, so RefreshWith receives the tile before Configure sets its name, target
            // and icon.
            if (isConsole)
            {
                // Pin tile and admin-mode screen
                builder.RegisterType<HomeTileViewModel>()
                    .As<IExtension>()
                    .WithExtensionMetadata("CD4A3FD8-4068-4D0A-924C-CBAB647D4C12",
                        "9C24CF2B-8C52-4483-9D7C-ECBFCE641705")
                    .OnActivated(p => p.Instance.Configure(Properties.Resources.Pin_DisplayName, "80D9D31D-8AA7-4D15-950B-102F4C5863A1", "IntelPinIcon"))
                    .OnActivating(p => p.Context.Resolve<PinIANotifier>().RefreshWith(p.Instance))
                    .InstancePerLifetimeScope();

                // The navigation id is the first GUID on EnrollmentViewModel's Extension
                // attribute, the same id used by the home tile and the credential tile.
                builder.RegisterType<SideMenuSubItemViewModel>()
                    .As<IExtension>()
                    .WithExtensionMetadata("BB3B0D6E-E6C5-4A4C-8314-F1E0D849FF43", "3BE4563F-C425-4509-9B19-645805DCE722")
                    .WithNavigationMetadata("80D9D31D-8AA7-4D15-950B-102F4C5863A1")
                    .OnActivating(p => p.Instance.Configure(Properties.Resources.Pin_DisplayName))
                    .InstancePerLifetimeScope();

                // Wire up event handlers and create the tile
                builder.RegisterType<PinIANotifier>().AsSelf()
                    .InstancePerLifetimeScope();
            }

            // Shared user enrollment and admin enrollment screen
            if (isConsole || isUserEnrollment)
            {
                // Shared by console and userEnrollment modes, so authentication mode has no
                // enrollment screen.
                builder.RegisterType<EnrollmentViewModel>()
                    .As<IExtension>()
                    .WithExtensionMetadata()
                    .InstancePerLifetimeScope();
            }

            // User enrollment tile
            if (isConsole || isUserEnrollment)
            {
                // The credential tile navigates to the enrollment screen by the same id and is
                // registered under the same condition, so its target exists whenever the tile
                // does.
                builder.RegisterType<CredentialTileViewModel>()
                    .As<IExtension>()
                    .WithExtensionMetadata("6FF900FD-DF15-470E-B1D9-B695D2E3DFE6",
                        "4E05B933-90A5-42B5-AA08-8922A752973E", int.MaxValue)
                    .WithCredentialTypesMetadata(NorteNor.Interop.CredentialTypes.Pin)
                    .WithNavigationMetadata("80D9D31D-8AA7-4D15-950B-102F4C5863A1")
                    .OnActivating(p => p.Instance.Configure(Properties.Resources.Pin_DisplayName, "IntelPinIcon"))
                    .InstancePerLifetimeScope();
            }

            // SingleInstance gives one provider for the whole container, shared by both view
            // models across all lifetime scopes.
            builder.RegisterType<IntelPinTokenProvider>().AsSelf()
                .SingleInstance();

            // Adding the assembly to AssemblySource lets Caliburn.Micro locate the views defined
            // in it, such as EnrollmentView for EnrollmentViewModel.
            AssemblySource.Instance.RegisterAssembly(ThisAssembly);
        }
    }
}
