using System.Windows.Controls;

namespace NorteNor.OBVIZA.Console.Extensions
{
    public partial class PasswordReviewTileView : UserControl
    {
        public PasswordReviewTileView()
        {
            InitializeComponent();
        }
    }
}
