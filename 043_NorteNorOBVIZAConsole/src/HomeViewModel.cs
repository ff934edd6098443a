using Autofac;
using Caliburn.Micro;
using NorteNor.OBVIZA.Console.Properties;

namespace NorteNor.OBVIZA.Console
{
    /// <summary>
    /// The home page: the groups filed under its own id (identity, device and agent security),
    /// each with its tiles, and the settings tiles filed under 5BA71627-….
    /// </summary>
    [Extension("E8DB6B0A-D1E1-451E-9C49-743417F98E18", "F06BF41A-882D-42B5-9C30-8948F62555F3")]
    public class HomeViewModel : Conductor<IExtension>.Collection.AllActive, IExtension
    {
        private const string SettingsExtensionId = "5BA71627-4CB4-4686-A523-D4F3B98C109D";

        private readonly ILifetimeScope lifetimeScope;

        public HomeViewModel(ILifetimeScope lifetimeScope)
        {
            this.lifetimeScope = lifetimeScope;

            DisplayName = Resources.Home_DisplayName;
            Settings = new Conductor<IExtension>.Collection.AllActive { DisplayName = Resources.Home_Settings };
            Settings.ConductWith(this);
        }

        public Conductor<IExtension>.Collection.AllActive Settings { get; }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            Items.AddRange(lifetimeScope.GetChildrenExtensions(ExtensionAttribute.GetExtensionAttribute<HomeViewModel>().Id));
            Settings.Items.AddRange(lifetimeScope.GetChildrenExtensions(SettingsExtensionId));
        }
    }
}
