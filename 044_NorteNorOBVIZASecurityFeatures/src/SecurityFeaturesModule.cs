/*
 * Registers the security feature screens and services with the Autofac container for one of two
 * hosts, chosen by the mode string given at construction. In security setup mode, and only when
 * the current user is elevated, it adds the settings screen configured for setup and three review
 * tiles. Each tile is resolved once per lifetime scope and configured in its activation hook with
 * a title and an authentication domain. In console mode it adds the side menu tile and sub-item
 * plus the settings screen configured for console use. Both modes share the moniker registration
 * that creates the elevated settings object. Both also hand this assembly to Caliburn.Micro.
 */
using System;
using Autofac;
using Caliburn.Micro;
using NorteNor.Interop.Core;

namespace NorteNor.OBVIZA.SecurityFeatures
{
    public class SecurityFeaturesModule : Module
    {
        private readonly bool isConsole;
        private readonly bool isSecuritySetup;

        public SecurityFeaturesModule(string mode)
        {
            // Only the two known modes are accepted; any other value, null included, throws, so
            // exactly one of the two flags ends up true.
            switch(mode)
            {
            case "console":
                this.isConsole = true;
                break;
            case "securitySetup":
                this.isSecuritySetup = true;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(mode));
            }
        }

        protected override void Load(ContainerBuilder builder)
        {
            // Without elevation nothing setup-specific is registered, so the setup host gets only
            // the shared registrations at the end.
            if(this.isSecuritySetup && CurrentUserInformation.IsElevated())
            {
                // Security Features
                builder.RegisterType<SettingsViewModel>().As<IExtension>().Named<INavigationExtension>("CDAB0D90-DE34-45B2-AEE3-19DD500C355D").WithExtensionMetadata("CDAB0D90-DE34-45B2-AEE3-19DD500C355D", "F06BF41A-882D-42B5-9C30-8948F62555F3", int.MaxValue-1)
                    .OnActivating(p => {
                        p.Instance.ConfigureForSecuritySetup();
                    }).InstancePerLifetimeScope();

                // Review tiles
                builder.RegisterType<ReviewTileViewModel>().As<IExtension>().WithExtensionMetadata("25616060-E68B-4F63-9F81-47B7B43C7E38", "60EF9BA4-17D8-4C24-9E9D-662E6DE5C19D", 1)
                    .OnActivating(p => {
                        // The three tiles are the same type; their registrations differ only in
                        // metadata and in the Configure call Autofac makes when it activates each
                        // instance.
                        p.Instance.Configure(Properties.Resources.SecurityFeatures_WindowsLogon_Title, AuthenticationDomains.Windows, "PasswordIcon");
                    }).InstancePerLifetimeScope();
                builder.RegisterType<ReviewTileViewModel>().As<IExtension>().WithExtensionMetadata("111D6667-8B1B-4D6B-939E-2F733C244E95", "60EF9BA4-17D8-4C24-9E9D-662E6DE5C19D", 2)
                    .OnActivating(p => {
                        p.Instance.Configure(Properties.Resources.SecurityFeatures_PreBoot_Title, AuthenticationDomains.PreBoot, string.Empty);
                    }).InstancePerLifetimeScope();
                builder.RegisterType<ReviewTileViewModel>().As<IExtension>().WithExtensionMetadata("F184CBEA-2790-4F45-9F30-555E234DEB3A", "60EF9BA4-17D8-4C24-9E9D-662E6DE5C19D", 3)
                    .OnActivating(p => {
                        p.Instance.Configure(Properties.Resources.SecurityFeatures_OneStepLogon_Title, AuthenticationDomains.OneStepLogon, string.Empty);
                    }).InstancePerLifetimeScope();
            }
            if (this.isConsole)
            {
                // Security Features item in the Side Menu
                builder.RegisterType<SettingsTileViewModel>().As<IExtension>().WithExtensionMetadata("299883CA-4F0F-4A3D-93B0-AABC049DE468", "5BA71627-4CB4-4686-A523-D4F3B98C109D", 4)
                    .OnActivating(p => {
                        // The second argument is the same identifier under which the settings
                        // screen is registered and which the sub-item uses as navigation metadata.
                        p.Instance.Configure(Properties.Resources.SecurityFeatures_DisplayName, "CDAB0D90-DE34-45B2-AEE3-19DD500C355D", "AdministratorIcon");
                    }).InstancePerLifetimeScope();

                builder.RegisterType<SideMenuSubItemViewModel>().As<IExtension>().WithExtensionMetadata("985A489E-7836-4B66-9AEE-7310429A1E16", "CD11F4EF-2A96-4EAA-B8DE-BE6CB001D5A4", 4)
                    .WithNavigationMetadata("CDAB0D90-DE34-45B2-AEE3-19DD500C355D")
                    .OnActivating(p => {
                        p.Instance.Configure(Properties.Resources.SecurityFeatures_DisplayName);
                    }).InstancePerLifetimeScope();

                // Security Features
                builder.RegisterType<SettingsViewModel>().As<IExtension>().Named<INavigationExtension>("CDAB0D90-DE34-45B2-AEE3-19DD500C355D").WithExtensionMetadata()
                    .OnActivating(p => {
                        p.Instance.ConfigureForConsole();
                    }).InstancePerLifetimeScope();
            }

            // API
            builder.RegisterType<ElevationMoniker<ISecurityFeaturesElevatedSettings, SecurityFeaturesElevatedSettings>>().As<IElevationMoniker<ISecurityFeaturesElevatedSettings>>().InstancePerDependency();

            // Lets Caliburn.Micro search this assembly when it locates the views for view models
            // such as SettingsViewModel.
            AssemblySource.Instance.RegisterAssembly(this.ThisAssembly);
        }
    }
}
