/*
 * Supplies the colors and brushes for the critical-count badge. By default this is a red fill with
 * white text and symbol, replaced by system colors when Windows runs in high contrast. The static
 * constructor picks the colors once per process, and the static brush properties wrap the chosen
 * colors in brushes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NorteNor.OBVIZA
{
    /// <summary>
    /// Interaction logic for CounterCriticalView.xaml
    /// </summary>
    public partial class CounterCriticalView : UserControl
    {
        /// <summary>
        /// These are the default palette: the hover and pressed steps darken the red background and
        /// border, while the foreground and symbol stay white in every state.
        /// </summary>
        public static readonly Color ForegroundColor = Color.FromRgb(255, 255, 255);
        public static readonly Color ForegroundHoverColor = Color.FromRgb(255, 255, 255);
        public static readonly Color ForegroundPressedColor = Color.FromRgb(255, 255, 255);
        public static readonly Color BackgroundColor = Color.FromRgb(255, 94, 94);
        public static readonly Color BackgroundHoverColor = Color.FromRgb(229, 57, 53);
        public static readonly Color BackgroundPressedColor = Color.FromRgb(211, 47, 47);
        public static readonly Color BorderColor = Color.FromRgb(255, 94, 94);
        public static readonly Color BorderHoverColor = Color.FromRgb(229, 57, 53);
        public static readonly Color BorderPressedColor = Color.FromRgb(211, 47, 47);
        public static readonly Color BorderSymbolColor = Color.FromRgb(255, 255, 255);
        public static readonly Color BorderSymbolHoverColor = Color.FromRgb(255, 255, 255);
        public static readonly Color BorderSymbolPressedColor = Color.FromRgb(255, 255, 255);

        /// <summary>
        /// Runs after the field initializers, which is why it may assign the readonly fields and
        /// why, in high contrast, these values replace the defaults. The choice is made once and
        /// holds for the rest of the process.
        /// </summary>
        static CounterCriticalView()
        {
            if (SystemParameters.HighContrast)
            {
                // Normal and pressed states use control colors and hover uses highlight colors,
                // giving the same three-state pattern for foreground, background, border and
                // symbol.
                ForegroundColor = SystemColors.ControlTextColor;
                ForegroundHoverColor = SystemColors.HighlightTextColor;
                ForegroundPressedColor = SystemColors.ControlTextColor;

                BackgroundColor = SystemColors.ControlColor;
                BackgroundHoverColor = SystemColors.HighlightColor;
                BackgroundPressedColor = SystemColors.ControlColor;

                BorderColor = SystemColors.ControlTextColor;
                BorderHoverColor = SystemColors.HighlightTextColor;
                BorderPressedColor = SystemColors.ControlTextColor;

                BorderSymbolColor = SystemColors.ControlTextColor;
                BorderSymbolHoverColor = SystemColors.HighlightTextColor;
                BorderSymbolPressedColor = SystemColors.ControlTextColor;
            }
        }

        public CounterCriticalView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each read creates a new brush from the current color, so no two callers share one brush
        /// instance.
        /// </summary>
        public static SolidColorBrush ForegroundBrush => new SolidColorBrush(ForegroundColor);
        public static SolidColorBrush ForegroundHoverBrush => new SolidColorBrush(ForegroundHoverColor);
        public static SolidColorBrush ForegroundPressedBrush => new SolidColorBrush(ForegroundPressedColor);
        public static SolidColorBrush BackgroundBrush => new SolidColorBrush(BackgroundColor);
        public static SolidColorBrush BackgroundHoverBrush => new SolidColorBrush(BackgroundHoverColor);
        public static SolidColorBrush BackgroundPressedBrush => new SolidColorBrush(BackgroundPressedColor);
        public static SolidColorBrush BorderRootBrush => new SolidColorBrush(BorderColor);
        public static SolidColorBrush BorderRootHoverBrush => new SolidColorBrush(BorderHoverColor);
        public static SolidColorBrush BorderRootPressedBrush => new SolidColorBrush(BorderPressedColor);
        public static SolidColorBrush BorderSymbolBrush => new SolidColorBrush(BorderSymbolColor);
        public static SolidColorBrush BorderSymbolHoverBrush => new SolidColorBrush(BorderSymbolHoverColor);
        public static SolidColorBrush BorderSymbolPressedBrush => new SolidColorBrush(BorderSymbolPressedColor);
    }
}
