using System;
using Autofac;
using Caliburn.Micro;
using NorteNor.Interop;
using NorteNor.Interop.Cards;
using NorteNor.Interop.Core;
using NorteNor.OBVIZA.Cards.Properties;

namespace NorteNor.OBVIZA.Cards
{
    /// <summary>
    /// Autofac module of the cards plug-in: a sign-in tile and pane for each card kind in every
    /// mode; in the console the cards page, a tab page holding the settings page, with its
    /// settings tile, side-menu entry and elevated settings; the token provider and the cards
    /// policy always.
    /// </summary>
    public class CardsModule : Module
    {
        private const string SettingsPageId = "88C196D0-545E-4192-BBD0-E447D3165EC2";
        private const string AuthenticationTiles = "5DCAE828-9F33-4B7B-9E49-E26FC79961FB";
        private readonly bool isConsole;

        /// <summary>
        /// Accepts only "console", "userEnrollment" or "authentication"; anything else throws.
        /// </summary>
        public CardsModule(string mode)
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
            RegisterAuthentication<AuthenticationSmartViewModel>(builder, CardsKnownIds.SmartCardAuthenticationTile, 16, CredentialTypes.SmartCard, Resources.SmartCard_DisplayName);
            RegisterAuthentication<AuthenticationContactlessViewModel>(builder, CardsKnownIds.ContactlessCardAuthenticationTile, 32, CredentialTypes.ContactlessCard, Resources.ContactlessCard_DisplayName);
            RegisterAuthentication<AuthenticationProximityViewModel>(builder, CardsKnownIds.ProximityCardAuthenticationTile, 64, CredentialTypes.ProximityEmployeeBadge, Resources.ProximityCard_DisplayName);

            if (isConsole)
            {
                builder.RegisterType<TabScreenViewModel>().As<IExtension>()
                    .WithExtensionMetadata(CardsKnownIds.TabScreen, "F06BF41A-882D-42B5-9C30-8948F62555F3", 0)
                    .OnActivating(p => p.Instance.Configure(Resources.Cards_DisplayName, p.Context.GetChildrenExtensions(CardsKnownIds.TabScreen)))
                    .InstancePerLifetimeScope();
                builder.RegisterType<SettingsViewModel>().As<IExtension>()
                    .WithExtensionMetadata()
                    .Named<INavigationExtension>(SettingsPageId)
                    .InstancePerLifetimeScope();
                builder.RegisterType<SettingsTileViewModel>().As<IExtension>()
                    .WithExtensionMetadata("Cards.SettingsTile", "5BA71627-4CB4-4686-A523-D4F3B98C109D", 5)
                    .OnActivating(p => p.Instance.Configure(Resources.Cards_DisplayName, SettingsPageId, "CardsIcon"))
                    .InstancePerLifetimeScope();
                builder.RegisterType<SideMenuSubItemViewModel>().As<IExtension>()
                    .WithExtensionMetadata("Cards.SideMenu", "CD11F4EF-2A96-4EAA-B8DE-BE6CB001D5A4", 5)
                    .WithNavigationMetadata(SettingsPageId)
                    .OnActivating(p => p.Instance.Configure(Resources.Cards_DisplayName))
                    .InstancePerLifetimeScope();
                builder.RegisterType<ElevationMoniker<ICardsElevatedSettings, CardsElevatedSettings>>()
                    .As<IElevationMoniker<ICardsElevatedSettings>>().InstancePerDependency();
            }

            builder.RegisterType<CardsTokenProvider>().As<ICardsTokenProvider>().InstancePerLifetimeScope();

            DPEnvironment.DPApiCore.RegisterPolicyCards();
            AssemblySource.Instance.RegisterAssembly(ThisAssembly);
        }

        /// <summary>The tile (named by its id) and the pane that follows it.</summary>
        private static void RegisterAuthentication<TPane>(ContainerBuilder builder, string tileId, int order, CredentialTypes credentialType, string displayName)
            where TPane : IExtension
        {
            builder.Register(p => new AuthenticationTileViewModel(p.Resolve<INavigationManager>())).As<IExtension>()
                .Named<AuthenticationTileViewModel>(tileId)
                .WithExtensionMetadata(tileId, AuthenticationTiles, order)
                .WithCredentialTypesMetadata(credentialType)
                .OnActivating(p => p.Instance.Configure(displayName, "CardsIcon"))
                .InstancePerLifetimeScope();
            builder.RegisterType<TPane>().As<IExtension>()
                .WithExtensionMetadata()
                .WithCredentialTypesMetadata(credentialType)
                .WithParameter((p, c) => p.ParameterType == typeof(AuthenticationTileViewModel),
                               (p, c) => c.ResolveNamed<AuthenticationTileViewModel>(tileId))
                .InstancePerLifetimeScope();
        }
    }
}
