using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Caliburn.Micro;

namespace NorteNor.OBVIZA
{
    public class NavigationArgs
    {
        public string ExtensionId { get; set; }

        /// <summary>Set by a navigation extension that has done the navigation itself.</summary>
        public bool Handled { get; set; }
    }

    public interface INavigationManager
    {
        Task<bool> NavigateToAsync(NavigationArgs navigationArgs);
    }

    /// <summary>
    /// Registered under the id of a page (or of a command such as "next"), it is asked before the
    /// page opens: false stops the navigation, Handled means it has navigated itself.
    /// </summary>
    public interface INavigationExtension
    {
        Task<bool> NavigateToAsync(NavigationArgs navigationArgs);
    }

    public static class NavigationManagerExtensions
    {
        public static Task<bool> NavigateToAsync(this INavigationManager navigationManager, string extensionId)
        {
            return navigationManager.NavigateToAsync(new NavigationArgs { ExtensionId = extensionId });
        }

        /// <summary>Navigates to the extension id that the [Extension] attribute of T names.</summary>
        public static Task<bool> NavigateToAsync<T>(this INavigationManager navigationManager)
        {
            return navigationManager.NavigateToAsync(ExtensionAttribute.GetExtensionAttribute<T>().Id);
        }
    }

    /// <summary>
    /// Opens an extension by id: the extension and its parents up to the root are found from the
    /// registrations' metadata, each is asked through the navigation extensions registered under
    /// its id (guards, and pages that prepare themselves), and then each parent conductor
    /// activates the next one down.
    /// </summary>
    public class NavigationManager : PropertyChangedBase, INavigationManager
    {
        private readonly ILifetimeScope lifetimeScope;
        private string rootExtensionId;
        private string currentExtensionId;

        public NavigationManager(ILifetimeScope lifetimeScope)
        {
            this.lifetimeScope = lifetimeScope;
        }

        public string CurrentExtensionId
        {
            get { return currentExtensionId; }
            private set
            {
                if (currentExtensionId == value) return;
                currentExtensionId = value;
                NotifyOfPropertyChange(nameof(CurrentExtensionId));
            }
        }

        /// <summary>Sets the extension at which every navigation chain starts (the shell).</summary>
        public void Build(string rootExtensionId)
        {
            this.rootExtensionId = rootExtensionId;
        }

        public async Task<bool> NavigateToAsync(NavigationArgs navigationArgs)
        {
            if (navigationArgs == null) throw new ArgumentNullException(nameof(navigationArgs));

            var extensions = lifetimeScope.Resolve<IEnumerable<Lazy<IExtension, CredentialExtensionMetadata>>>().ToArray();
            var chain = new List<Lazy<IExtension, CredentialExtensionMetadata>>();
            for (var id = navigationArgs.ExtensionId; id != rootExtensionId;)
            {
                var extension = extensions.LastOrDefault(p => p.Metadata.Id == id);
                if (extension == null || chain.Contains(extension)) break;
                chain.Insert(0, extension);
                id = extension.Metadata.ParentId;
            }

            // An id that names no extension (a command such as "next") is left to its navigation
            // extension; an extension whose parents do not lead to the root cannot be shown.
            if (chain.Count == 0) return await AskGuards(navigationArgs.ExtensionId, navigationArgs) ?? false;
            if (chain[0].Metadata.ParentId != rootExtensionId) return false;

            foreach (var extension in chain)
            {
                if (await AskGuards(extension.Metadata.Id, navigationArgs) == false) return false;
                if (navigationArgs.Handled) return true;
            }

            object parent = extensions.LastOrDefault(p => p.Metadata.Id == rootExtensionId)?.Value;
            foreach (var extension in chain)
            {
                (parent as IConductor)?.ActivateItem(extension.Value);
                parent = extension.Value;
            }

            CurrentExtensionId = navigationArgs.ExtensionId;
            return true;
        }

        /// <summary>
        /// Asks every navigation extension registered under the id, in registration order, until
        /// one refuses or handles the navigation; null when none is registered.
        /// </summary>
        private async Task<bool?> AskGuards(string id, NavigationArgs navigationArgs)
        {
            var guards = lifetimeScope.ResolveNamed<IEnumerable<INavigationExtension>>(id).ToArray();
            if (guards.Length == 0) return null;

            foreach (var guard in guards)
            {
                if (!await guard.NavigateToAsync(navigationArgs)) return false;
                if (navigationArgs.Handled) break;
            }

            return true;
        }
    }
}
