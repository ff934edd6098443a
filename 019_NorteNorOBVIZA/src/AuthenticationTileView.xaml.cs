/*
 * Fills the tile's path geometry from its view model once the view has loaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace NorteNor.OBVIZA
{
    /// <summary>
    /// Interaction logic for AuthenticationTileView.xaml
    /// </summary>
    public sealed partial class AuthenticationTileView
    {
        public AuthenticationTileView()
        {
            InitializeComponent();
        }

        private void AuthenticationTileView_Loaded(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as AuthenticationTileViewModel;
            if (viewModel == null)
            {
                return;
            }

            // A geometry supplied directly wins over the resource key; with neither, the path
            // keeps whatever the XAML set.
            if (viewModel.Icon != null)
            {
                PathElement.Data = viewModel.Icon;
            }
            else if (viewModel.IconResourceKey != null)
            {
                // Sets a resource reference rather than doing a one-time lookup, so the path
                // follows later changes to that resource.
                PathElement.SetResourceReference(Path.DataProperty, viewModel.IconResourceKey);
            }
        }
    }
}
