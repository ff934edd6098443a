/*
 * Code-behind for a review tile. Once the tile is loaded, it paints its path element from the
 * tile's view model. A geometry set directly wins; otherwise the icon is bound as a resource
 * reference by key, so it follows later resource changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace NorteNor.OBVIZA.SecurityFeatures
{
    public sealed partial class ReviewTileView : UserControl
    {
        public ReviewTileView()
        {
            this.InitializeComponent();
        }

        private void ReviewTileView_Loaded(object sender, RoutedEventArgs e)
        {
            var context = DataContext as ReviewTileViewModel;
            // Without a ReviewTileViewModel as data context, the path keeps whatever data the
            // markup gave it.
            if(context == null)
                return;

            if(context.Icon != null)
                PathElement.Data = context.Icon;
            else if (context.IconResourceKey != null)
                PathElement.SetResourceReference(System.Windows.Shapes.Path.DataProperty, context.IconResourceKey);
        }
    }
}
