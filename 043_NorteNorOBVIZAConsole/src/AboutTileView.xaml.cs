/*
 * Code-behind for the about tile view, which only loads its markup.
 */
using System.Windows.Controls;

namespace NorteNor.OBVIZA.Console {
    public partial class AboutTileView : UserControl {
        public AboutTileView() {
            InitializeComponent();
        }
    }
}
