using System;
using Autofac;
using Caliburn.Micro;
using NorteNor.Interop.Bluetooth;
using NorteNor.Interop.Core;
using NorteNor.OBVIZA.Bluetooth.Properties;

namespace NorteNor.OBVIZA.Bluetooth
{
    /// <summary>
    /// Autofac module of the Bluetooth plug-in while the agent engine is off (024's module takes
    /// its turn when it is on): in the console the settings page, a tab of the Bluetooth page, with
    /// its settings tile, side-menu entry and elevated settings; the token provider and the
    /// Bluetooth policies in every mode.
    /// </summary>
    public class BluetoothModule : Module
    {
        private const string SettingsPageId = "87F792D5-82A4-4823-9CD4-518AD34A5BAE";
        private readonly bool isConsole;

        /// <summary>
        /// Accepts only "console", "userEnrollment" or "authentication"; anything else throws.
        /// </summary>
        public BluetoothModule(string mode)
        {
            switch (mode)
            {
                case "console": isConsole = true; break;
                case "userEnrollment":
                case "authentication": break;
                default: throw new ArgumentOutOfRangeException(nameof(mode));
            }
        }

        protected override void Load(ContainerBuilder builder)
        {
            if (SynoVex.IsIntelAuthenticateEnabled)
                return;

            if (isConsole)
            {
                builder.RegisterType<TabScreenViewModel>().As<IExtension>()
                    .WithExtensionMetadata(BluetoothKnownIds.TabScreen, "F06BF41A-882D-42B5-9C30-8948F62555F3", 0)
                    .OnActivating(p => p.Instance.Configure(Resources.Bluetooth_DisplayName, p.Context.GetChildrenExtensions(BluetoothKnownIds.TabScreen)))
                    .InstancePerLifetimeScope();
                builder.RegisterType<SettingsViewModel>().As<IExtension>()
                    .WithExtensionMetadata()
                    .Named<INavigationExtension>(SettingsPageId)
                    .InstancePerLifetimeScope();
                builder.RegisterType<SettingsTileViewModel>().As<IExtension>()
                    .WithExtensionMetadata("Bluetooth.SettingsTile", "5BA71627-4CB4-4686-A523-D4F3B98C109D", 6)
                    .OnActivating(p => p.Instance.Configure(Resources.Bluetooth_DisplayName, SettingsPageId, "BluetoothIcon"))
                    .InstancePerLifetimeScope();
                builder.RegisterType<SideMenuSubItemViewModel>().As<IExtension>()
                    .WithExtensionMetadata("Bluetooth.SideMenu", "CD11F4EF-2A96-4EAA-B8DE-BE6CB001D5A4", 6)
                    .WithNavigationMetadata(SettingsPageId)
                    .OnActivating(p => p.Instance.Configure(Resources.Bluetooth_DisplayName))
                    .InstancePerLifetimeScope();
                builder.RegisterType<ElevationMoniker<IBluetoothElevatedSettings, BluetoothElevatedSettings>>()
                    .As<IElevationMoniker<IBluetoothElevatedSettings>>().InstancePerDependency();
            }

            builder.RegisterType<BluetoothTokenProvider>().As<IBluetoothTokenProvider>().InstancePerLifetimeScope();

            DPEnvironment.DPApiCore.RegisterPolicyBluetooth();
            AssemblySource.Instance.RegisterAssembly(ThisAssembly);
        }
    }
}
