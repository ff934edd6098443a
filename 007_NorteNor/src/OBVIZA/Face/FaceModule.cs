/*
 * Registers face-credential view models and services with an Autofac container. Which
 * registrations happen depends on a mode string given to the constructor. The constructor turns
 * the mode into two flags, and Load reads them together with SynoVex settings. Unless Load returns
 * early, it registers the authentication pieces in every mode. Enrollment and credential tiles are
 * added only for console or user enrollment. The home tile, side menu and notifier are added only
 * for console, when face enrollment is enabled and FaceTokenProvider reports support. Load ends by
 * recording a face credential with DPEnvironment and passing this assembly to Caliburn.Micro's
 * AssemblySource.
 */
using System;
using Autofac;
using Caliburn.Micro;
using NorteNor.OBVIZA.Face.Properties;
using NorteNor.OBVIZA.Framework;
using NorteNor.Interop;
using NorteNor.Interop.Core;

namespace NorteNor.OBVIZA.Face {
    public class FaceModule : Module {
        /// <summary>
        /// Set only by the "console" mode. At most one of the two flags is true, and both stay
        /// false for "authentication".
        /// </summary>
        private readonly bool isConsole;
        private readonly bool isUserEnrollment;

        /// <summary>
        /// Any mode other than the three listed, including null, falls to the default case and
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public FaceModule(string mode) {
            switch (mode) {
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
        protected override void Load(ContainerBuilder builder) {
            // When this is true, Load registers nothing: no view models, no FaceTokenProvider, no
            // DPEnvironment credential and no assembly for Caliburn.
            if (SynoVex.IsIntelAuthenticateEnabled) return;

            // authentication
            builder.Register(p => new AuthenticationTileViewModel(p.Resolve<INavigationManager>())).As<IExtension>()
                .Named<AuthenticationTileViewModel>("6BC22AAE-2DA5-4B7C-AD4D-3DD75F42E0FD")
                .WithExtensionMetadata("6BC22AAE-2DA5-4B7C-AD4D-3DD75F42E0FD", "5DCAE828-9F33-4B7B-9E49-E26FC79961FB", 16)
                .WithCredentialTypesMetadata(CredentialTypes.Face)
                .OnActivating(p => p.Instance.Configure(Resources.Face_DisplayName, Icon))
                .InstancePerLifetimeScope();
            // The constructor parameter of type AuthenticationTileViewModel is filled by resolving
            // the tile under the same name it was registered with above. Both strings must match
            // or resolution fails. Being per lifetime scope, the view model shares one tile
            // instance within a scope.
            builder.RegisterType<AuthenticationViewModel>().As<IExtension>()
                .WithExtensionMetadata()
                .WithCredentialTypesMetadata(CredentialTypes.Face)
                .WithParameter((p, c) => p.ParameterType == typeof(AuthenticationTileViewModel),
                               (p, c) => c.ResolveNamed<AuthenticationTileViewModel>("6BC22AAE-2DA5-4B7C-AD4D-3DD75F42E0FD"))
                .InstancePerLifetimeScope();

            // Registrations in this block need the face flag in SynoVex.EnrollmentCredentialTypes.
            // The credential tile further down does not.
            if (SynoVex.EnrollmentCredentialTypes.HasFlag(CredentialTypes.Face)) {
                if (isConsole || isUserEnrollment) {
                    builder.RegisterType<EnrollmentViewModel>().As<IExtension>()
                        .WithExtensionMetadata()
                        .Named<INavigationExtension>("80633E9F-FAF3-4CA4-96DE-07558B582F65")
                        .InstancePerLifetimeScope();
                }
                // Activating HomeTileViewModel resolves FaceNotifier, which is registered only
                // inside this same block, so both must stay under one condition.
                if (isConsole && FaceTokenProvider.IsSupported()) {
                    builder.RegisterType<HomeTileViewModel>().As<IExtension>()
                        .WithExtensionMetadata("B7AD19E7-C261-4610-AD24-496E92B8D515", "E5A9EB52-2CBE-495A-AC87-0CED6791425D", 16)
                        .OnActivating(p => p.Instance.Configure(Resources.Face_DisplayName, "80633E9F-FAF3-4CA4-96DE-07558B582F65", Icon))
                        .OnActivating(p => p.Context.Resolve<FaceNotifier>().RefreshWith(p.Instance))
                        .InstancePerLifetimeScope();
                    // Uses as navigation metadata the same name under which EnrollmentViewModel is
                    // registered as INavigationExtension.
                    builder.RegisterType<SideMenuSubItemViewModel>().As<IExtension>()
                        .WithExtensionMetadata("09340511-6764-4B4A-8907-2EC32E9AA5F8", "8D5F990F-F8E6-4544-9C7B-C2D8CD275721", 16)
                        .WithNavigationMetadata("80633E9F-FAF3-4CA4-96DE-07558B582F65")
                        .OnActivating(p => p.Instance.Configure(Resources.Face_DisplayName))
                        .InstancePerLifetimeScope();
                    builder.RegisterType<FaceNotifier>().AsSelf().InstancePerLifetimeScope();
                }
            }
            // Registered for console and user enrollment whether or not face is in
            // SynoVex.EnrollmentCredentialTypes.
            if (isConsole || isUserEnrollment) {
                builder.RegisterType<CredentialTileViewModel>().As<IExtension>()
                    .WithExtensionMetadata("E75FA361-21A7-42E3-9B8D-FDE3C93484DB", "4E05B933-90A5-42B5-AA08-8922A752973E", 16)
                    .WithNavigationMetadata("80633E9F-FAF3-4CA4-96DE-07558B582F65")
                    .WithCredentialTypesMetadata(CredentialTypes.Face)
                    .OnActivating(p => p.Instance.Configure(Resources.Face_DisplayName, Icon))
                    .InstancePerLifetimeScope();
            }
            // Registered in every mode that passes the early return, so IFaceTokenProvider is
            // resolvable in authentication mode too.
            builder.RegisterType<FaceTokenProvider>().As<IFaceTokenProvider>()
                .InstancePerLifetimeScope();

            // These two calls act on state outside the container and run on every Load that passes
            // the early return.
            DPEnvironment.RegisterCredential(new CredentialInfo { Name = "Face", IsPrimary = true, IsMultiValue = false, CredentialType = CredentialTypes.Face });
            AssemblySource.Instance.RegisterAssembly(ThisAssembly);
        }

        /// <summary>
        /// Parsed once when the type initializes and shared by every Configure call above. A
        /// malformed path string would fail type initialization.
        /// </summary>
        private static readonly System.Windows.Media.Geometry Icon = System.Windows.Media.Geometry.Parse("M0.69499981,83.908997 L3.6182754,83.908997 3.6182754,96.576691 17.65,96.576691 17.65,99.5 C10.751068,99.5 2.6438506,99.5 2.6438503,99.5 1.5719827,99.5 0.69499999,98.623009 0.69499981,97.551125 0.69499999,97.551125 0.69499999,90.00898 0.69499981,83.908997 z M96.576759,81.883003 L99.5,81.883003 99.5,96.576828 99.5,99.5 96.576759,99.5 82.896004,99.5 82.896004,96.576828 96.576759,96.576828 z M66.194,63.154999 C70.384041,63.154999 75.665436,64.265839 79.075935,66.214676 86.130791,70.248581 90.886002,77.849052 90.886002,86.560364 L90.886002,92.211998 87.514481,92.211998 87.514481,86.560364 C87.514481,79.369339 83.636261,72.704117 77.399918,69.137939 74.710503,67.598351 70.091713,66.526489 66.194,66.526489 z M33.454998,63.154999 L33.454998,66.526489 C29.557289,66.526489 24.938501,67.598351 22.249081,69.137939 16.012743,72.704117 12.134521,79.369347 12.134521,86.560364 L12.134521,92.211998 8.7629995,92.211998 8.7629995,86.560364 C8.7629995,77.849052 13.518208,70.248581 20.573065,66.214676 23.983562,64.265839 29.264959,63.154999 33.454998,63.154999 z M25.075001,40.021999 L27.998201,40.021999 C31.077309,49.648952 39.885891,56.625568 50.253513,56.625568 60.621136,56.625568 69.429718,49.648952 72.547798,40.021999 L75.471001,40.021999 C72.274773,51.247143 62.199467,59.431999 50.272999,59.431999 38.326847,59.431999 28.251547,51.247143 25.075001,40.021999 z M8.8800001,33.473999 L10.380584,33.473999 86.013969,33.473999 90.885994,33.473999 90.885994,36.260513 76.230934,36.260513 76.230934,36.279999 73.405159,36.279999 73.405159,36.260513 27.120878,36.260513 27.120878,36.279999 24.275612,36.279999 24.275612,36.260513 8.8800001,36.260513 z M50.253498,5.4690003 C63.856426,5.4689999 75.042786,16.109642 76.367996,29.732 L73.542175,29.732 C72.23645,17.668709 62.297352,8.2558346 50.253498,8.2558346 38.229137,8.2558346 28.290035,17.649221 26.964823,29.732 L24.139,29.732 C25.464214,16.109642 36.650574,5.4689999 50.253498,5.4690003 z M82.544998,0.5 C89.443932,0.5 97.551147,0.5 97.551147,0.5 98.623016,0.5 99.5,1.3769938 99.5,2.4488754 99.5,2.448875 99.5,9.9910212 99.5,16.091 L96.576721,16.091 96.576721,3.4233124 82.544998,3.4233124 z M0.5,0.5 L3.4232388,0.5 17.104,0.5 17.104,3.4231753 3.4232388,3.4231753 3.4232388,18.116999 0.5,18.116999 0.5,3.4231753 z");
    }
}
