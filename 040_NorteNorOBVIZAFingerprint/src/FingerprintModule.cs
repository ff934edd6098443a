using System;
using Autofac;
using Caliburn.Micro;
using NorteNor.Interop;
using NorteNor.Interop.Core;
using NorteNor.Interop.Fingerprint;
using NorteNor.OBVIZA.Fingerprint.Properties;

namespace NorteNor.OBVIZA.Fingerprint {
  /// <summary>
  /// Autofac module of the fingerprint plug-in: the sign-in tile and pane in every mode, and in
  /// the console the admin settings page (a tab of the fingerprint page) with its elevated
  /// settings; the token provider and the fingerprint policies always.
  /// </summary>
  public class FingerprintModule : Module {
    private const string TileId = "Fingerprint.Tile";
    private const string PageId = "9E162136-3A38-43C0-8A50-6F713CC3F823";
    private readonly bool isConsole;

    /// <summary>
    /// Only "console", "userEnrollment" and "authentication" are accepted; any other value, null
    /// included, throws.
    /// </summary>
    public FingerprintModule(string mode) {
      switch (mode) {
      case "console":
        isConsole = true;
        break;
      case "userEnrollment":
      case "authentication":
        break;
      default:
        throw new ArgumentOutOfRangeException(nameof(mode));
      }
    }

    protected override void Load(ContainerBuilder builder) {
      builder.Register(p => new AuthenticationTileViewModel(p.Resolve<INavigationManager>())).As<IExtension>()
        .Named<AuthenticationTileViewModel>(TileId)
        .WithExtensionMetadata(TileId, "5DCAE828-9F33-4B7B-9E49-E26FC79961FB", 8)
        .WithCredentialTypesMetadata(CredentialTypes.Fingerprint)
        .OnActivating(p => p.Instance.Configure(Resources.Authentication_Tile_DisplayName, "FingerprintIcon"))
        .InstancePerLifetimeScope();
      builder.RegisterType<AuthenticationViewModel>().As<IExtension>()
        .WithExtensionMetadata()
        .WithCredentialTypesMetadata(CredentialTypes.Fingerprint)
        .WithParameter((p, c) => p.ParameterType == typeof(AuthenticationTileViewModel),
                       (p, c) => c.ResolveNamed<AuthenticationTileViewModel>(TileId))
        .InstancePerLifetimeScope();

      if (isConsole) {
        // The fingerprint page is a tab page; the admin settings are its tab (Order 2).
        builder.RegisterType<TabScreenViewModel>().As<IExtension>()
          .WithExtensionMetadata(PageId, "F06BF41A-882D-42B5-9C30-8948F62555F3", 0)
          .OnActivating(p => p.Instance.Configure(Resources.Fingerprints_DisplayName, p.Context.GetChildrenExtensions(PageId)))
          .InstancePerLifetimeScope();
        builder.RegisterType<AdminSettingsViewModel>().As<IExtension>()
          .WithExtensionMetadata()
          .Named<INavigationExtension>("31C9A1FA-8AE9-4F61-87B9-6DA0F9790B95")
          .InstancePerLifetimeScope();
        builder.RegisterType<SettingsTileViewModel>().As<IExtension>()
          .WithExtensionMetadata("Fingerprint.SettingsTile", "5BA71627-4CB4-4686-A523-D4F3B98C109D", 4)
          .OnActivating(p => p.Instance.Configure(Resources.Fingerprints_DisplayName, "31C9A1FA-8AE9-4F61-87B9-6DA0F9790B95", "FingerprintIcon"))
          .InstancePerLifetimeScope();
        builder.RegisterType<SideMenuSubItemViewModel>().As<IExtension>()
          .WithExtensionMetadata("Fingerprint.SideMenu", "CD11F4EF-2A96-4EAA-B8DE-BE6CB001D5A4", 4)
          .WithNavigationMetadata("31C9A1FA-8AE9-4F61-87B9-6DA0F9790B95")
          .OnActivating(p => p.Instance.Configure(Resources.Fingerprints_DisplayName))
          .InstancePerLifetimeScope();
        builder.RegisterType<ElevationMoniker<IFingerprintElevatedSettings, FingerprintElevatedSettings>>().As<IElevationMoniker<IFingerprintElevatedSettings>>().InstancePerDependency();
      }

      builder.RegisterType<FingerprintTokenProvider>().As<IFingerprintTokenProvider>()
        .OnActivating(p => p.Instance.Initialize())
        .InstancePerLifetimeScope();

      PolicyRegistrationExtension.RegisterPolicyFingerprint(DPEnvironment.DPApiCore);
      AssemblySource.Instance.RegisterAssembly(ThisAssembly);
    }
  }
}
