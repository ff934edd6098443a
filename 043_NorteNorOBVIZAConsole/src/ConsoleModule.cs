/*
 * Registers the console's services and view models with an Autofac container. Most entries expose
 * a view model as IExtension with extension metadata and, where given, an OnActivating callback
 * that configures each new instance with a display string and an icon key before it is handed out.
 * The same view model types are registered several times, each with its own id string, so each
 * registration yields its own separately configured instance. The id strings refer to one another
 * across registrations, so editing one usually means editing its partner.
 */
using Autofac;
using NorteNor.Interop.Password;
using NorteNor.OBVIZA.Authentication;
using NorteNor.OBVIZA.Console.Properties;
using NorteNor.OBVIZA.Console.SecuritySetup;

namespace NorteNor.OBVIZA.Console
{
    /// <summary>
    /// Deriving from Autofac's Module means Load runs when the module is passed to a
    /// ContainerBuilder's RegisterModule.
    /// </summary>
    internal class ConsoleModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // SingleInstance gives every resolver across the container the same
            // NotificationManager, while the view models below are created once per lifetime
            // scope.
            builder
                .RegisterType<NotificationManager>()
                .As<INotificationManager>()
                .SingleInstance();

            // ContentViewModel, HomeViewModel and the other entries with a parameterless
            // WithExtensionMetadata get no id, parent string or number here, unlike the configured
            // menu entries.
            builder
                .RegisterType<ContentViewModel>()
                .As<IExtension>()
                .WithExtensionMetadata()
                .OnActivating(p => p.Instance.Configure(true))
                .InstancePerLifetimeScope();

            builder
                .RegisterType<HomeViewModel>()
                .As<IExtension>()
                .WithExtensionMetadata()
                .InstancePerLifetimeScope();

            // This is the first of five SideMenuHeaderItemViewModel registrations sharing the same
            // second metadata argument. Only this one has navigation metadata, and that id is the
            // second argument of the three HomeGroupViewModel registrations. Because all are
            // registered as IExtension, resolving the collection returns each one, whereas
            // resolving a single IExtension returns the last registration.
            builder
                .RegisterType<SideMenuHeaderItemViewModel>()
                .As<IExtension>()
                .WithExtensionMetadata("2B08E0C6-7EC4-4FE6-8176-8F9930C88957", "30B2DCFE-86D5-42D5-BE6A-D05E6C4FE4D8", int.MinValue)
                .WithNavigationMetadata("E8DB6B0A-D1E1-451E-9C49-743417F98E18")
                .OnActivating(p => p.Instance.Configure(Resources.Home_DisplayName, "IXVEROIcon"))
                .InstancePerLifetimeScope();

            // This header's id reappears as the second metadata argument of the
            // SideMenuSubItemViewModel further down. Its number 1073741823 is int.MaxValue / 2,
            // rounded down.
            builder
                .RegisterType<SideMenuHeaderItemViewModel>()
                .As<IExtension>()
                .WithExtensionMetadata("CD11F4EF-2A96-4EAA-B8DE-BE6CB001D5A4", "30B2DCFE-86D5-42D5-BE6A-D05E6C4FE4D8", 1073741823)
                .OnActivating(p => p.Instance.Configure(Resources.Home_Settings, "SettingsIcon"))
                .InstancePerLifetimeScope();

            // Each group passes its own id both to WithExtensionMetadata and to
            // GetChildrenExtensions, so the two strings must stay equal. The lookup runs through
            // the activation context each time an instance is activated. The group numbers 100,
            // 200 and 300 match the numbers of the header registrations that follow each group.
            builder
                .RegisterType<HomeGroupViewModel>()
                .As<IExtension>()
                .WithExtensionMetadata("E5A9EB52-2CBE-495A-AC87-0CED6791425D", "E8DB6B0A-D1E1-451E-9C49-743417F98E18", 100)
                .OnActivating(p => p.Instance.Configure(Resources.IdentitySecurity_DisplayName, "IdentitySecurityIcon", p.Context.GetChildrenExtensions("E5A9EB52-2CBE-495A-AC87-0CED6791425D")))
                .InstancePerLifetimeScope();

            builder
                .RegisterType<SideMenuHeaderItemViewModel>()
                .As<IExtension>()
                .WithExtensionMetadata("8D5F990F-F8E6-4544-9C7B-C2D8CD275721", "30B2DCFE-86D5-42D5-BE6A-D05E6C4FE4D8", 100)
                .OnActivating(p => p.Instance.Configure(Resources.IdentitySecurity_DisplayName, "IdentitySecurityIcon"))
                .InstancePerLifetimeScope();

            builder
                .RegisterType<HomeGroupViewModel>()
                .As<IExtension>()
                .WithExtensionMetadata("F9F00C3B-9593-4674-A63B-5B60C3B92F68", "E8DB6B0A-D1E1-451E-9C49-743417F98E18", 200)
                .OnActivating(p => p.Instance.Configure(Resources.DeviceSecurity_DisplayName, "DeviceSecurityIcon", p.Context.GetChildrenExtensions("F9F00C3B-9593-4674-A63B-5B60C3B92F68")))
                .InstancePerLifetimeScope();

            builder
                .RegisterType<SideMenuHeaderItemViewModel>()
                .As<IExtension>()
                .WithExtensionMetadata("406AE8A9-0004-4759-A81F-A359D5D77E8D", "30B2DCFE-86D5-42D5-BE6A-D05E6C4FE4D8", 200)
                .OnActivating(p => p.Instance.Configure(Resources.DeviceSecurity_DisplayName, "DeviceSecurityIcon"))
                .InstancePerLifetimeScope();

            builder
                .RegisterType<HomeGroupViewModel>()
                .As<IExtension>()
                .WithExtensionMetadata("9C24CF2B-8C52-4483-9D7C-ECBFCE641705", "E8DB6B0A-D1E1-451E-9C49-743417F98E18", 300)
                .OnActivating(p => p.Instance.Configure(Resources.IntelAuthenticate_DisplayName, "IntelIcon", p.Context.GetChildrenExtensions("9C24CF2B-8C52-4483-9D7C-ECBFCE641705")))
                .InstancePerLifetimeScope();

            builder
                .RegisterType<SideMenuHeaderItemViewModel>()
                .As<IExtension>()
                .WithExtensionMetadata("3BE4563F-C425-4509-9B19-645805DCE722", "30B2DCFE-86D5-42D5-BE6A-D05E6C4FE4D8", 300)
                .OnActivating(p => p.Instance.Configure(Resources.IntelAuthenticate_DisplayName, "IntelIcon"))
                .InstancePerLifetimeScope();


            // The fully qualified name selects the WelcomeViewModel in the SecuritySetup
            // namespace. It is registered with the literal "Root" as its second argument and 0 as
            // its number.
            builder
                .RegisterType<SecuritySetup.WelcomeViewModel>()
                .As<IExtension>()
                .WithExtensionMetadata("0FA12EF1-DE5E-45C3-B590-985CCACE63E4", "Root", 0)
                .InstancePerLifetimeScope();

            // The welcome page signs in and sets the password through it, as in setup mode.
            builder.RegisterType<PasswordTokenProvider>().As<IPasswordTokenProvider>().OnActivated(p => p.Instance.Initialize()).InstancePerLifetimeScope();

            builder
                .RegisterType<UserInformationViewModel>()
                .As<IExtension>()
                .WithExtensionMetadata()
                .InstancePerLifetimeScope();

            builder
                .RegisterType<CounterWarningViewModel>()
                .As<IExtension>()
                .WithExtensionMetadata()
                .InstancePerLifetimeScope();

            // The second Configure argument equals the navigation metadata id of the sub-item
            // below, and both use Resources.About_DisplayName.
            builder
                .RegisterType<SettingsTileViewModel>()
                .As<IExtension>()
                .WithExtensionMetadata("184A5E0A-B11E-44B4-90D5-43E4E0B1CF2B", "5BA71627-4CB4-4686-A523-D4F3B98C109D", int.MaxValue)
                .OnActivating(p => p.Instance.Configure(Resources.About_DisplayName, "2B262AC8-C81A-4EA0-9F66-75EABE6420BB","IXVEROIcon"))
                .InstancePerLifetimeScope();

            builder
                .RegisterType<SideMenuSubItemViewModel>()
                .As<IExtension>()
                .WithExtensionMetadata("848333C7-E3F9-4C5D-AA35-9C4C7F5D0F4A", "CD11F4EF-2A96-4EAA-B8DE-BE6CB001D5A4", int.MaxValue)
                .WithNavigationMetadata("2B262AC8-C81A-4EA0-9F66-75EABE6420BB")
                .OnActivating(p => p.Instance.Configure(Resources.About_DisplayName))
                .InstancePerLifetimeScope();

            builder
                .RegisterType<AboutPageViewModel>()
                .As<IExtension>()
                .WithExtensionMetadata()
                .InstancePerLifetimeScope();
        }
    }
}
