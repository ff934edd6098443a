using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using Caliburn.Micro;

namespace NorteNor.OBVIZA
{
    /// <summary>A tile that can show a notification (for example a warning triangle), or none (null).</summary>
    public interface IHaveNotification
    {
        object Notification { get; set; }
    }

    /// <summary>A warning sign with its message, shown on a tile.</summary>
    public class TriangleNotificationViewModel : PropertyChangedBase
    {
        public TriangleNotificationViewModel(string message)
        {
            Message = message;
        }

        public string Message { get; }

        public override string ToString() => Message;
    }

    /// <summary>The name and icon (a geometry or the key of a geometry resource) that every tile shows.</summary>
    public abstract class TileViewModel : Screen, IExtension, IHaveNotification
    {
        // Kept untyped, so that the tile also loads where WPF's Geometry does not (tests under Mono).
        private object icon;
        private object notification;

        public Geometry Icon => icon as Geometry;

        public string IconResourceKey => icon as string;

        public object Notification
        {
            get { return notification; }
            set
            {
                notification = value;
                NotifyOfPropertyChange(nameof(Notification));
            }
        }

        protected void SetIcon(object icon)
        {
            this.icon = icon;
        }
    }

    /// <summary>A home page tile that opens its page.</summary>
    public class HomeTileViewModel : TileViewModel
    {
        private readonly INavigationManager navigationManager;

        public HomeTileViewModel(INavigationManager navigationManager)
        {
            this.navigationManager = navigationManager;
        }

        public string NavigateToExtensionId { get; private set; }

        public void Configure(string displayName, string navigateToExtensionId, string iconResourceKey)
        {
            Configure(displayName, navigateToExtensionId, (object)iconResourceKey);
        }

        public void Configure(string displayName, string navigateToExtensionId, Geometry icon)
        {
            Configure(displayName, navigateToExtensionId, (object)icon);
        }

        private void Configure(string displayName, string navigateToExtensionId, object icon)
        {
            DisplayName = displayName;
            NavigateToExtensionId = navigateToExtensionId;
            SetIcon(icon);
        }

        public Task Navigate() => navigationManager.NavigateToAsync(NavigateToExtensionId);
    }

    /// <summary>A settings page tile that opens its page.</summary>
    public class SettingsTileViewModel : HomeTileViewModel
    {
        public SettingsTileViewModel(INavigationManager navigationManager) : base(navigationManager)
        {
        }
    }

    /// <summary>A tile of one credential in the credential list; the list opens the page its metadata names.</summary>
    public class CredentialTileViewModel : TileViewModel
    {
        public void Configure(string displayName, string iconResourceKey)
        {
            DisplayName = displayName;
            SetIcon(iconResourceKey);
        }

        public void Configure(string displayName, Geometry icon)
        {
            DisplayName = displayName;
            SetIcon(icon);
        }
    }

    /// <summary>An entry of the side menu; the menu opens the page its metadata names.</summary>
    public class SideMenuSubItemViewModel : Screen, IExtension
    {
        public void Configure(string displayName)
        {
            DisplayName = displayName;
        }
    }

    /// <summary>A page of tabs: its children, of which the first is shown first.</summary>
    public class TabScreenViewModel : Conductor<IExtension>.Collection.OneActive, IExtension
    {
        public void Configure(string displayName, IEnumerable<IExtension> children)
        {
            DisplayName = displayName;
            Items.Clear();
            Items.AddRange(children);
            ActiveItem = Items.FirstOrDefault();
        }
    }

    /// <summary>A short message that pops up over the page and closes with it.</summary>
    public class PopupMessageViewModel : Screen
    {
        private readonly IWindowManager windowManager;

        public PopupMessageViewModel(IWindowManager windowManager)
        {
            this.windowManager = windowManager ?? throw new ArgumentNullException(nameof(windowManager));
        }

        public string Content { get; set; }

        /// <summary>Shows the popup at the window manager's default place (the current page).</summary>
        public void Show()
        {
            windowManager.ShowPopup(this, null, new Dictionary<string, object> { ["UseDefaultPlacementTarget"] = true });
        }
    }
}
