/*
 * Creates a borderless, always-on-top 400 by 300 black window whose only content is a black canvas
 * of the same size.
 */
using Caliburn.Micro;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using System.Windows.Media;
using Window = System.Windows.Window;
using WindowStyle = System.Windows.WindowStyle;

namespace Intel.Authenticate.Face
{
    public class WindowHelper : Window
    {
        private readonly Canvas _canvas = new Canvas();
        public WindowHelper()
        {
            // WPF requires WindowStyle.None when AllowsTransparency is true, and both must be set
            // before the window is shown.
            AllowsTransparency = true;
            WindowStyle = WindowStyle.None;
            Background = Brushes.Black;
            Topmost = true;
            Width = 400;
            Height = 300;
            // The canvas copies the size once, so resizing the window later does not resize it.
            _canvas.Width = Width;
            _canvas.Height = Height;
            _canvas.Background = Brushes.Black;
            Content = _canvas;
        }
    }
}
