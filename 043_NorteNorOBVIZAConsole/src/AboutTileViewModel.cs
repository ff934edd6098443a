/*
 * A tile extension titled for the about screen that opens the about page when its Navigate action
 * runs.
 */
using System;

namespace NorteNor.OBVIZA.Console {
    [Extension("About.Tile", "5BA71627-4CB4-4686-A523-D4F3B98C109D", Order = 7)]
    public class AboutTileViewModel : Caliburn.Micro.Screen, IExtension {
        private readonly INavigationManager navigationManager;

        /// <summary>
        /// Chains to the parameterless constructor first, so the display name is set on both
        /// construction paths.
        /// </summary>
        public AboutTileViewModel(INavigationManager navigationManager) : this () {
            this.navigationManager = navigationManager;
        }

        public AboutTileViewModel() {
            DisplayName = "About Contoso Client Security";
        }

        public void Navigate() {
            // Asks the shared navigation manager to show the about page view model.
            navigationManager.NavigateToAsync<AboutPageViewModel>();
        }
    }
}
