using System.Windows;
using System.Windows.Input;

namespace NorteNor.OBVIZA
{
    /// <summary>
    /// Remembers the most recent keyboard or mouse input event of the application, so that focus
    /// behaviours can tell a selection made by keys or the wheel from one made by a click.
    /// </summary>
    public static class FocusManager
    {
        static FocusManager()
        {
            InputManager.Current.PreProcessInput += (s, e) =>
            {
                var input = e.StagingItem.Input;
                if (input is KeyEventArgs || input is MouseButtonEventArgs || input is MouseWheelEventArgs) MostRecentInputEventArgs = input;
            };
        }

        public static InputEventArgs MostRecentInputEventArgs { get; private set; }
    }
}
