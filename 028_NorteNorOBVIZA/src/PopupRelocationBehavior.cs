/*
 * Keeps an open popup attached to its placement target by making it recompute its position
 * whenever the hosting window moves.
 */
namespace NorteNor.OBVIZA
{
    using System;
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Interactivity;

    public class PopupRelocationBehavior : Behavior<Popup>
    {
        /// <summary>
        /// The window found at attach time, kept so the same handler can be removed on detach.
        /// </summary>
        Window window;

        protected override void OnAttached()
        {
            base.OnAttached();
            // A popup with no placement target at attach time is never hooked. A target set later
            // is not picked up.
            if (this.AssociatedObject.PlacementTarget == null) return;

            this.window = Window.GetWindow(this.AssociatedObject);
            if (this.window != null) this.window.LocationChanged += Window_LocationChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            // Nothing to remove when no window was found or the popup had no placement target.
            if (this.window != null) window.LocationChanged -= Window_LocationChanged;
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            var popup = this.AssociatedObject;
            if (!popup.IsOpen) return; //failsafe, since closed popups don't relocate when the window is dragged

            //tiny nudge makes the popup refresh and relocate itself
            var originalHorizontalOffset = popup.HorizontalOffset;
            popup.HorizontalOffset = originalHorizontalOffset + 1;
            popup.HorizontalOffset = originalHorizontalOffset;
        }
    }
}
