/*
 * Builds a borderless, always-on-top black window of 400 by 300 that allows transparency, with a
 * black canvas of the same size as its content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Intel.Authenticate.PtdPin
{
    public class WindowHelper : Window
    {
        private readonly Canvas _canvas = new Canvas();
        public WindowHelper()
        {
            AllowsTransparency = true;
            WindowStyle = WindowStyle.None;
            Background = Brushes.Black;
            Topmost = true;
            Width = 400;
            Height = 300;
            _canvas.Width = Width;
            _canvas.Height = Height;
            _canvas.Background = Brushes.Black;
            Content = _canvas;
        }
    }
}
