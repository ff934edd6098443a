/*
 * Registers face-credential components with the Autofac container, choosing them by the mode
 * string given at construction and by checks made when Load runs. Load registers nothing when the
 * feature flag is off or when the engine file fails either signature check. Authentication view
 * models need face support. Console mode adds the home tile, side menu item and notifier. Console
 * or user-enrollment mode adds the enrollment page and its menu tile. Once verification passes,
 * every mode gets the token provider singleton, the primary-credential entry and the assembly
 * registration.
 */
using System;
using Autofac;
using static NorteNor.DP;
using NorteNor.OBVIZA;
using NorteNor.OBVIZA.Face.IA.Properties;
using NorteNor.Interop;
using NorteNor.Interop.Core;
using Intel.Authenticate.Face.IntelSignCheck;
using static  NorteNor.PInvoke.Mfa;

namespace NorteNor.OBVIZA.Face.IA
{
    public class FaceIAModule : Module
    {
        /// <summary>
        /// Set only for "console" mode. Together with isUserEnrollment it selects what Load
        /// registers, and "authentication" mode leaves both false.
        /// </summary>
        private readonly Boolean isConsole;
        private readonly Boolean isUserEnrollment;

        /// <summary>
        /// Accepts exactly three mode strings. Any other value, including null (which matches no
        /// case), reaches default and throws ArgumentOutOfRangeException.
        /// </summary>
        public FaceIAModule(String mode)
        {
            switch (mode)
            {
                case "console":
                    this.isConsole = true;
                    break;
                case "userEnrollment":
                    this.isUserEnrollment = true;
                    break;
                case "authentication":
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode));
            }
        }

        /// <summary>
        /// Every registration depends on the early returns above it, so the enabled check and the
        /// signature checks must stay first.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            using (Trace.Hdr(this))
            {
                // Returning here leaves the builder untouched: no view model, token provider,
                // credential entry or assembly is registered.
                if (!SynoVex.IsIntelAuthenticateEnabled) return;

                // Both checks must pass. A file that is trusted but whose signature chains to a
                // different root hash is still rejected, and nothing is registered.
                if (!Authenticode.VerifyFileTrust(EnginePath) ||
                    !Authenticode.VerifyFileSignatureRootHash(EnginePath, Authenticode.IntelHash))
                {
                    Trace.Message("Image verification failed.");
                    return;
                }

                // Computed once and reused by each later block that needs it, so the support check
                // runs a single time per Load.
                var isFaceSupported = SecureFaceTokenProvider.IsSupported();

                Trace.Message(String.Format("isFaceSupported: {0}", isFaceSupported));

                if (isFaceSupported)
                {
                    // The tile's display name and icon key are applied in OnActivating, before the
                    // instance is handed to whoever resolves it.
                    builder.RegisterType<AuthenticationTileViewModel>().As<IExtension>().WithExtensionMetadata(
                            id: "91238D6A-E0D7-4983-BA15-BE450B7E190E",
                            parentId: "5DCAE828-9F33-4B7B-9E49-E26FC79961FB",
                            order: 16)
                        // available credential types, see CredentialTypes enumeration for the whole list
                        .WithCredentialTypesMetadata(CredentialTypes.Face)
                        .OnActivating(p =>
                        {
                            // set face specific UI elements, see AuthenticationTileViewModel properties
                            p.Instance.Configure(Resources.Face_DisplayName, "IntelFaceIcon");
                        })
                        .InstancePerLifetimeScope();

                    // Uses extension metadata without an id, parent or order, unlike the tiles,
                    // but is still tagged with the Face credential type.
                    builder.RegisterType<AuthenticationViewModel>()
                        .As<IExtension>()
                        .WithExtensionMetadata()
                        .WithCredentialTypesMetadata(CredentialTypes.Face)
                        .InstancePerLifetimeScope();
                }

                //if it is console - add home page tile and side menu item
                if (this.isConsole && isFaceSupported)
                {
                    // OnActivating resolves FaceNotifier from the same context. That resolution
                    // succeeds only because FaceNotifier is registered in this same block, and
                    // both are per lifetime scope, so the tile binds to its scope's notifier.
                    builder.RegisterType<HomeTileViewModel>()
                        .As<IExtension>()
                        .WithExtensionMetadata(
                            id: "AAA5BB0A-1D50-4244-9308-C2511459D444",
                            parentId: "9C24CF2B-8C52-4483-9D7C-ECBFCE641705",
                            order: 16)
                        .OnActivated(args =>
                        {
                            // setup Face specific UI elements, see HomeTileViewModel properties
                            args.Instance.Configure(Resources.Face_DisplayName, "Face.Page", "IntelFaceIcon");
                        })
                        .OnActivating(args =>
                        {
                            // bind credntial notifier to UI
                            args.Context.Resolve<FaceNotifier>().RefreshWith(args.Instance);
                        })
                        .InstancePerLifetimeScope();

                    // Its navigation metadata "Face.Page" matches the id given to
                    // EnrollmentViewModel below.
                    builder.RegisterType<SideMenuSubItemViewModel>()
                        .As<IExtension>()
                        .WithExtensionMetadata(
                            id: "BB3B0D6E-E6C5-4A4C-8314-F1E0D849FF43",
                            parentId: "3BE4563F-C425-4509-9B19-645805DCE722",
                            order: 16)
                        .WithNavigationMetadata("Face.Page")
                        .OnActivating(args =>
                        {
                            // setup common UI elements, see SideMenuSubItemViewModel properties
                            args.Instance.Configure(Resources.Face_DisplayName);
                        })
                        .InstancePerLifetimeScope();

                    // Must remain registered wherever HomeTileViewModel is, or activating the home
                    // tile cannot resolve its notifier.
                    builder.RegisterType<FaceNotifier>().AsSelf().InstancePerLifetimeScope();
                }

                // The page id "Face.Page" is the navigation target named by the side menu item and
                // the credential tile.
                if ((this.isConsole || this.isUserEnrollment) && isFaceSupported)
                {
                    // credential enrollment page
                    builder.RegisterType<EnrollmentViewModel>()
                        .As<IExtension>()
                        .WithExtensionMetadata(
                            id: "Face.Page",
                            parentId: "F06BF41A-882D-42B5-9C30-8948F62555F3")
                        .InstancePerLifetimeScope();
                }

                // Only the mode decides this registration; isFaceSupported is not consulted here.
                if (this.isConsole || this.isUserEnrollment)
                {
                    // credential enrollment page menu tile
                    builder.RegisterType<CredentialTileViewModel>()
                        .As<IExtension>()
                        .WithExtensionMetadata(
                            id: "6419686B-C562-4DC0-93BB-BF4AA25D69E6",
                            parentId: "4E05B933-90A5-42B5-AA08-8922A752973E",
                            order: 16)
                        .WithCredentialTypesMetadata(CredentialTypes.Face)
                        .WithNavigationMetadata("Face.Page")
                        .OnActivating(args => args.Instance.Configure(Resources.Face_DisplayName, "IntelFaceIcon"))
                        .InstancePerLifetimeScope();
                }

                // register as ISecureFaceTokenProvider too, not overriding the one already registered by SDK
                builder.RegisterType<SecureFaceTokenProvider>().As<ISecureFaceTokenProvider>().As<IFaceTokenProvider>()
                    .SingleInstance();

                //set Face as primary credential
                DPEnvironment.RegisterCredential(new CredentialInfo
                {
                    IsPrimary = true,
                    CredentialType = CredentialTypes.Face
                });

                //register this module assembly to be able to find resources from views
                Caliburn.Micro.AssemblySource.Instance.RegisterAssembly(this.ThisAssembly);
            }
        }
    }
}
