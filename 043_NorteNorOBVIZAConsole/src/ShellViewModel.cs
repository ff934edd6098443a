using Autofac;
using Caliburn.Micro;

namespace NorteNor.OBVIZA.Console
{
    /// <summary>
    /// The main window: the root of every navigation chain (its id is the parent id "Root" of the
    /// content, the setup wizard and the other top pages), the header strip of the extensions filed
    /// under A4B1D6E7-…, and the window's busy state. Once initialized it opens the startup page.
    /// </summary>
    [Extension("Root", null)]
    public class ShellViewModel : Conductor<IExtension>.Collection.OneActive, IExtension, IBusyManager
    {
        private const string HeaderExtensionId = "A4B1D6E7-0B5C-4990-BD53-AC0F2C3B35C9";

        private readonly INavigationManager navigationManager;
        private readonly ILifetimeScope lifetimeScope;
        private string startupPage;
        private int busyCount;

        public ShellViewModel(INavigationManager navigationManager, ILifetimeScope lifetimeScope)
        {
            this.navigationManager = navigationManager;
            this.lifetimeScope = lifetimeScope;

            HeaderItems = new Conductor<IExtension>.Collection.AllActive();
            HeaderItems.ConductWith(this);
        }

        public Conductor<IExtension>.Collection.AllActive HeaderItems { get; }

        public bool IsBusy => busyCount > 0;

        public void Configure(string startupPage)
        {
            this.startupPage = startupPage;
        }

        protected override async void OnInitialize()
        {
            base.OnInitialize();

            HeaderItems.Items.AddRange(lifetimeScope.GetChildrenExtensions(HeaderExtensionId));
            await navigationManager.NavigateToAsync(startupPage);
        }

        void IBusyManager.Block()
        {
            busyCount++;
            NotifyOfPropertyChange(nameof(IsBusy));
        }

        void IBusyManager.Unblock()
        {
            if (busyCount == 0) return;
            busyCount--;
            NotifyOfPropertyChange(nameof(IsBusy));
        }
    }
}
