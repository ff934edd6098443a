/*
 * Builds the warning badge from XAML and, in high contrast, recolors its named parts with system
 * brushes.
 */
using System.Windows;
using System.Windows.Controls;

namespace NorteNor.OBVIZA
{
    /// <summary>
    /// Interaction logic for CounterWarningView.xaml
    /// </summary>
    public partial class CounterWarningView : UserControl
    {
        public CounterWarningView()
        {
            InitializeComponent();

            // Must follow InitializeComponent, which creates the named elements; the check is made
            // once per view instance.
            if(SystemParameters.HighContrast)
            {
                Border.Background = SystemColors.ControlBrush;
                Border.BorderBrush = SystemColors.ControlTextBrush;
                Title.Foreground = SystemColors.ControlTextBrush;
                Symbol.Fill = SystemColors.ControlBrush;
                Symbol.Stroke = SystemColors.ControlTextBrush;
                Counter.Foreground = SystemColors.ControlTextBrush;
            }
        }
    }
}
