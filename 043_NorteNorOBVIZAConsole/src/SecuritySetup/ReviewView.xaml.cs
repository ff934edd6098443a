using System.Windows.Controls;

namespace NorteNor.OBVIZA.Console.SecuritySetup
{
    public partial class ReviewView : UserControl
    {
        public ReviewView()
        {
            InitializeComponent();
        }
    }
}
