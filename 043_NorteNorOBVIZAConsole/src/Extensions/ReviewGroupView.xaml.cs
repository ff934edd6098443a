using System.Windows.Controls;

namespace NorteNor.OBVIZA.Console.Extensions
{
    public partial class ReviewGroupView : UserControl
    {
        public ReviewGroupView()
        {
            InitializeComponent();
        }
    }
}
