/*
 * Registers the management UI into an Autofac container: policy editors, settings tiles, side menu
 * items, policy notifiers and elevation monikers. Which parts are registered depends on the mode
 * flag set by the constructor and on checks read during Load (SynoVex.IsIntelAuthenticateEnabled,
 * MfaPolicy, administrator status). Each group ties an editor, a settings tile and a side menu
 * item together through one shared navigation key string. Tiles resolve a notifier from the
 * activating context and pass themselves to it. Every Load ends by registering the management
 * policy and adding this assembly to Caliburn's AssemblySource.
 */
using System;
using Autofac;
using Caliburn.Micro;
using NorteNor.Interop.Core;

namespace NorteNor.OBVIZA.Management {
    public class ManagementModule : Module {
        private readonly bool isConsole;
        private readonly bool isUserEnrollment;

        /// <summary>
        /// Only the exact, case-sensitive strings "console" and "userEnrollment" are accepted; any
        /// other value, null included, reaches the default case and throws. A constructed module
        /// therefore always has exactly one of the two flags set.
        /// </summary>
        public ManagementModule(string mode) {
            switch (mode) {
                case "console":
                    this.isConsole = true;
                    break;
                case "userEnrollment":
                    this.isUserEnrollment = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode));
            }
        }
        protected override void Load(ContainerBuilder builder) {
            // Runs only in console mode when IsIntelAuthenticateEnabled is false. The block at the
            // next console check tests the opposite value of the same property.
            if (isConsole && !SynoVex.IsIntelAuthenticateEnabled) {
                // The guard is registered only for administrators. The first registration exposes
                // one per-scope instance under both editor keys, so both keys share it. The second
                // is a separate registration, so its key gets its own instance. Configure(true)
                // runs in OnActivated, after activation completes, unlike the OnActivating
                // handlers below.
                if (CurrentUserInformation.IsAdministrator()) {
                    builder.RegisterType<CurrentUserAuthenticationGuard>()
                        .Named<INavigationExtension>("1AB684C5-3E47-49EA-B9E0-DA77DD51B14A")
                        .Named<INavigationExtension>("266A8B93-B197-40AA-A4B8-16FAC70422A8")
                        .OnActivated(p => p.Instance.Configure(true))
                        .InstancePerLifetimeScope();

                    builder.RegisterType<CurrentUserAuthenticationGuard>()
                        .Named<INavigationExtension>("CDAB0D90-DE34-45B2-AEE3-19DD500C355D")
                        .OnActivated(p => p.Instance.Configure(true))
                        .InstancePerLifetimeScope();
                }

                // The admin policy editor is named with the same key string as the first guard
                // name and uses the matching id in its metadata, so navigation to that key can
                // find both.
                builder.RegisterType<PolicyEditorViewModel>().As<IExtension>().Named<INavigationExtension>("1AB684C5-3E47-49EA-B9E0-DA77DD51B14A").WithExtensionMetadata("1AB684C5-3E47-49EA-B9E0-DA77DD51B14A", "F06BF41A-882D-42B5-9C30-8948F62555F3", 0)
                    .OnActivating(p => p.Instance.ConfigureForAdminPolicy())
                    .InstancePerLifetimeScope();
                // The two OnActivating handlers run in the order they are added. The tile is
                // configured with its name, navigation key and icon first, and only then is the
                // admin notifier resolved from the same context and handed the tile.
                builder.RegisterType<SettingsTileViewModel>().As<IExtension>().WithExtensionMetadata(id: "5FF597F0-9AE2-49AC-B43F-D477A0C42EA3", parentId: "5BA71627-4CB4-4686-A523-D4F3B98C109D", order: 1)
                    .OnActivating(p => p.Instance.Configure(Properties.Resources.AdminPolicies_DisplayName, "1AB684C5-3E47-49EA-B9E0-DA77DD51B14A", "PolicyAdminIcon"))
                    .OnActivating(p => p.Context.ResolveNamed<UserPolicyNotifier>("6AB59165-7767-4883-88D6-E96897A4F41D").RefreshWith(p.Instance))
                    .InstancePerLifetimeScope();
                builder.RegisterType<SideMenuSubItemViewModel>().As<IExtension>().WithExtensionMetadata("83B0D710-FDE0-442E-9C9F-9A333348A665", "CD11F4EF-2A96-4EAA-B8DE-BE6CB001D5A4", 1).WithNavigationMetadata("1AB684C5-3E47-49EA-B9E0-DA77DD51B14A")
                    .OnActivating(p => p.Instance.Configure(Properties.Resources.AdminPolicies_DisplayName))
                    .InstancePerLifetimeScope();
                // Named so the tile can resolve it by that string. InstancePerLifetimeScope means
                // every resolve of this name within one scope returns the same notifier.
                builder.RegisterType<UserPolicyNotifier>().Named<UserPolicyNotifier>("6AB59165-7767-4883-88D6-E96897A4F41D")
                    .OnActivating(p => p.Instance.Configure(forAdmins:true))
                    .InstancePerLifetimeScope();

                // Mirrors the admin set for user policies: order 2 instead of 1,
                // ConfigureForUserPolicy, and a separate notifier configured with forAdmins:false.
                builder.RegisterType<PolicyEditorViewModel>().As<IExtension>().Named<INavigationExtension>("266A8B93-B197-40AA-A4B8-16FAC70422A8").WithExtensionMetadata("266A8B93-B197-40AA-A4B8-16FAC70422A8", "F06BF41A-882D-42B5-9C30-8948F62555F3", 0)
                    .OnActivating(p => p.Instance.ConfigureForUserPolicy())
                    .InstancePerLifetimeScope();
                builder.RegisterType<SettingsTileViewModel>().As<IExtension>().WithExtensionMetadata(id: "176BB069-87D2-4874-A557-E735E5AE8B21", parentId: "5BA71627-4CB4-4686-A523-D4F3B98C109D", order: 2)
                    .OnActivating(p => p.Instance.Configure(Properties.Resources.UserPolicies_DisplayName, "266A8B93-B197-40AA-A4B8-16FAC70422A8", "UserPolicyIcon"))
                    .OnActivating(p => p.Context.ResolveNamed<UserPolicyNotifier>("46B1A276-7E18-4746-961E-1815EF650608").RefreshWith(p.Instance))
                    .InstancePerLifetimeScope();
                builder.RegisterType<SideMenuSubItemViewModel>().As<IExtension>().WithExtensionMetadata("D05A5330-D5EB-4C78-9DE3-BFB6C4BBC313", "CD11F4EF-2A96-4EAA-B8DE-BE6CB001D5A4", 2).WithNavigationMetadata("266A8B93-B197-40AA-A4B8-16FAC70422A8")
                    .OnActivating(p => p.Instance.Configure(Properties.Resources.UserPolicies_DisplayName))
                    .InstancePerLifetimeScope();
                builder.RegisterType<UserPolicyNotifier>().Named<UserPolicyNotifier>("46B1A276-7E18-4746-961E-1815EF650608")
                    .OnActivating(p => p.Instance.Configure(forAdmins:false))
                    .InstancePerLifetimeScope();

                // InstancePerDependency gives every resolve a new moniker. The Intel block below
                // registers a different implementation for the same service.
                builder.RegisterType<ElevationMoniker<IPolicySaver, PolicySaver>>().As<IElevationMoniker<IPolicySaver>>().InstancePerDependency();
            }

            // The Intel policy set registers no guards and no notifier, and its tile is configured
            // with a single OnActivating handler.
            if (isConsole && SynoVex.IsIntelAuthenticateEnabled && !MfaPolicy.IsSccmManaged()) {
                builder.RegisterType<PolicyEditorViewModel>().As<IExtension>().Named<INavigationExtension>("3B3BC9E3-C9A4-47BB-9DD5-66B7829EB9F0").WithExtensionMetadata("3B3BC9E3-C9A4-47BB-9DD5-66B7829EB9F0", "F06BF41A-882D-42B5-9C30-8948F62555F3", 0)
                    .OnActivating(p => p.Instance.ConfigureForIaPolicy())
                    .InstancePerLifetimeScope();
                builder.RegisterType<SettingsTileViewModel>().As<IExtension>().WithExtensionMetadata(id: "1B0C6DE4-4FD6-4DAF-8C3C-EFD880CD284A", parentId: "5BA71627-4CB4-4686-A523-D4F3B98C109D", order: 1)
                    .OnActivating(p => p.Instance.Configure(Properties.Resources.IaPolicies_DisplayName, "3B3BC9E3-C9A4-47BB-9DD5-66B7829EB9F0", "IntelPolicyIcon"))
                    .InstancePerLifetimeScope();
                builder.RegisterType<SideMenuSubItemViewModel>().As<IExtension>().WithExtensionMetadata("96D3E230-7765-4E15-A5EA-80DAEFE010D1", "CD11F4EF-2A96-4EAA-B8DE-BE6CB001D5A4", 1).WithNavigationMetadata("3B3BC9E3-C9A4-47BB-9DD5-66B7829EB9F0")
                    .OnActivating(p => p.Instance.Configure(Properties.Resources.IaPolicies_DisplayName))
                    .InstancePerLifetimeScope();

                builder.RegisterType<ElevationMoniker<IPolicySaver, MfaPolicySaver.OutOfProcBridge>>().As<IElevationMoniker<IPolicySaver>>().InstancePerDependency();
            }

            // Registered in every console mode, whatever the Intel and administrator checks
            // return.
            if (isConsole) {
                builder.RegisterType<MyPoliciesViewModel>().As<IExtension>().WithExtensionMetadata()
                    .OnActivating(p => p.Instance.ConfigureDefault())
                    .InstancePerLifetimeScope();
                // Its tile uses the same navigation key as the side menu item registered below.
                // Its notifier is resolved by type rather than by name.
                builder.RegisterType<SettingsTileViewModel>().As<IExtension>().WithExtensionMetadata(id: "E017A1B3-8A49-443E-A22A-D63F5B2A96CF", parentId: "5BA71627-4CB4-4686-A523-D4F3B98C109D", order: 3)
                    .OnActivating(p => p.Instance.Configure(Properties.Resources.MyPolicies_DisplayName, "40122CE7-9E34-4387-991E-B227DED693C5", "MyPolicyIcon"))
                    .OnActivating(p => p.Context.Resolve<MyPolicyNotifier>().RefreshWith(p.Instance))
                    .InstancePerLifetimeScope();
                builder.RegisterType<SideMenuSubItemViewModel>().As<IExtension>().WithExtensionMetadata(id: "2F938AA9-7C0B-4C98-BBDA-7BA9C7613E87", parentId: "CD11F4EF-2A96-4EAA-B8DE-BE6CB001D5A4", order: 3).WithNavigationMetadata("40122CE7-9E34-4387-991E-B227DED693C5")
                    .OnActivating(p => p.Instance.Configure(Properties.Resources.MyPolicies_DisplayName))
                    .InstancePerLifetimeScope();
                // AsSelf lets the unnamed Resolve<MyPolicyNotifier>() in the tile's handler find
                // this registration.
                builder.RegisterType<MyPolicyNotifier>().AsSelf().InstancePerLifetimeScope();
            }

            if (isUserEnrollment) {
                // In enrollment mode the view model gets parent "Root" with order 0 and is set up
                // through ConfigureExternal instead of ConfigureDefault.
                builder.RegisterType<MyPoliciesViewModel>().As<IExtension>().WithExtensionMetadata("E8DB6B0A-D1E1-451E-9C49-743417F98E18", "Root", 0)
                    .OnActivating(p => p.Instance.ConfigureExternal())
                    .InstancePerLifetimeScope();
            }

            // The constructor always leaves one of these flags set, so this registration happens
            // on every Load.
            if (isConsole || isUserEnrollment) {
                builder.RegisterType<ElevationMoniker<IResetElevatedManager, ResetElevatedManager>>().As<IElevationMoniker<IResetElevatedManager>>().InstancePerDependency();
            }

            if (isConsole && MfaPolicy.IsSupported()) {
                // The TypedParameter fills the constructor argument of that type with an
                // OutOfProcBridge moniker, overriding any container registration for it. That
                // moniker object is created once here, so every activation receives the same
                // instance. The lambda passed to Configure reads IsIntelAuthenticateEnabled and
                // IsSccmManaged at activation time, not during Load.
                builder.RegisterType<AdministrativeViewModel>().As<IExtension>().Named<INavigationExtension>("48E27B9C-6C9B-4B08-A49E-2B1BBC64C426").WithExtensionMetadata()
                    .WithParameter(new TypedParameter(typeof(IElevationMoniker<IPolicySaver>), new ElevationMoniker<IPolicySaver, MfaPolicySaver.OutOfProcBridge>()))
                    .OnActivating(p => p.Instance.Configure(SynoVex.IsIntelAuthenticateEnabled, !MfaPolicy.IsSccmManaged()))
                    .InstancePerLifetimeScope();
                builder.RegisterType<SettingsTileViewModel>().As<IExtension>().WithExtensionMetadata(id: "BA81DA5C-946E-4F0A-90BA-4998F7D9D64C", parentId: "5BA71627-4CB4-4686-A523-D4F3B98C109D", order: 10)
                    .OnActivating(p => p.Instance.Configure(Properties.Resources.Administrative_DisplayName, "48E27B9C-6C9B-4B08-A49E-2B1BBC64C426", "ConfigurationIcon"))
                    .InstancePerLifetimeScope();
                builder.RegisterType<SideMenuSubItemViewModel>().As<IExtension>().WithExtensionMetadata(id: "3B98D435-07A2-4CD7-9E10-5ADA7DF445F0", parentId: "CD11F4EF-2A96-4EAA-B8DE-BE6CB001D5A4", order: 10).WithNavigationMetadata("48E27B9C-6C9B-4B08-A49E-2B1BBC64C426")
                    .OnActivating(p => p.Instance.Configure(Properties.Resources.Administrative_DisplayName))
                    .InstancePerLifetimeScope();
            }

            PolicyRegistrationExtension.RegisterManagementPolicy(DPEnvironment.DPApiCore);
            // ThisAssembly is this module's assembly. Registering it lets Caliburn search it when
            // locating views for the view models above.
            AssemblySource.Instance.RegisterAssembly(ThisAssembly);
        }
    }
}
