/*
 * Code-behind for the step-by-step security setup screen: it supplies the colors and converters
 * the XAML uses, draws a connector line between the step markers, and slides in the active page
 * when the view model moves between steps. The static constructor swaps the default palette for
 * system colors in high-contrast mode. Once the view loads it subscribes to the view model's
 * property changes, and each ActiveItem change is animated in a direction chosen from the view
 * model's LastNavigateToId, which the view model sets before it navigates.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Caliburn.Micro;
using NorteNor.OBVIZA.Console.Properties;

namespace NorteNor.OBVIZA.Console.SecuritySetup
{
    public partial class SecuritySetupView
    {
        /// <summary>
        /// Adds one to a boxed int, so a bound value of 0 becomes 1; any value that is not a boxed
        /// int makes the cast throw, and converting back is not supported.
        /// </summary>
        public static readonly IValueConverter Int32IncrementConverter = new Int32IncrementConverterInternal();
        /// <summary>
        /// Compares two bound ints and yields the sign of their comparison, for example 2 against 5
        /// gives a negative value and 5 against 5 gives 0.
        /// </summary>
        public static readonly IMultiValueConverter Int32CompareConverter = new Int32CompareConverterInternal();
        /// <summary>
        /// Default palette; the static constructor may overwrite these because static readonly
        /// fields remain assignable until it finishes.
        /// </summary>
        public static readonly Color ForegroundColor = Color.FromRgb(0xA9, 0xAD, 0xB5);
        public static readonly Color ForegroundSelectedColor = Color.FromRgb(0xFF, 0xFF, 0xFF);
        public static readonly Color BackgroundColor = Color.FromRgb(0x40, 0x48, 0x55);
        public static readonly Color CircleForegroundColor = Color.FromRgb(0xA9, 0xAD, 0xB5);
        public static readonly Color CircleBackgroundColor = Color.FromRgb(0x02, 0x02, 0x02);
        public static readonly Color CircleForegroundSelectedColor = Color.FromRgb(0x40, 0x48, 0x55);
        public static readonly Color CircleBackgroundSelectedColor = Color.FromRgb(0xFF, 0xFF, 0xFF);
        public static readonly Color CircleForegroundPreviousColor = Color.FromRgb(0x40, 0x48, 0x55);
        public static readonly Color CircleBackgroundPreviousColor = Color.FromRgb(0x00, 0xCB, 0xF2);
        public static readonly Color LineColor = Color.FromRgb(0x2A, 0x30, 0x3A);

        static SecuritySetupView()
        {
            // High contrast is read only once, when the type is initialized, so switching the mode
            // while the program runs does not change these colors.
            if (SystemParameters.HighContrast)
            {
                ForegroundColor = SystemColors.WindowTextColor;
                ForegroundSelectedColor = SystemColors.WindowTextColor;
                BackgroundColor = SystemColors.WindowColor;
                CircleForegroundColor = SystemColors.ControlColor;
                CircleBackgroundColor = SystemColors.ControlTextColor;
                CircleForegroundSelectedColor = SystemColors.HighlightTextColor;
                CircleBackgroundSelectedColor = SystemColors.HighlightColor;
                CircleForegroundPreviousColor = SystemColors.ControlColor;
                CircleBackgroundPreviousColor = SystemColors.ControlTextColor;
                LineColor = SystemColors.ControlTextColor;
            }
        }

#pragma warning disable S1144 // Unused private types or members should be removed. Referenced in XAML
        private class Int32IncrementConverterInternal : IValueConverter
#pragma warning restore S1144 // Unused private types or members should be removed
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return (int)value + 1;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

#pragma warning disable S1144 // Unused private types or members should be removed. Referenced in XAML
        private class Int32CompareConverterInternal : IMultiValueConverter
#pragma warning restore S1144 // Unused private types or members should be removed
        {
            public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // If either value is not an int, for example while a binding is still unset, the
                // result falls back to -1, the same as "less than".
                if (values[0] is int i1 && values[1] is int i2)
                {
                    return i1.CompareTo(i2);
                }
                return -1;
            }

            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

        public SecuritySetupView()
        {
            InitializeComponent();
        }

        private void StepsListBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // With fewer than two steps there is nothing to connect, so the line is collapsed to
            // zero height.
            if (StepsListBox.ItemContainerGenerator.Items.Count < 2)
            {
                StepsLine.Height = 0;
                return;
            }

            var firstContainer = (FrameworkElement)StepsListBox.ItemContainerGenerator.ContainerFromIndex(0);
            var lastContainer = (FrameworkElement)StepsListBox.ItemContainerGenerator.ContainerFromIndex(StepsListBox.ItemContainerGenerator.Items.Count - 1);
            // The line runs from the center of the first item to the center of the last one: a 300
            // px list whose first item is 40 px and last item is 60 px gets margins of 20 and 30,
            // so the line is 250 px tall.
            StepsLine.Margin = new Thickness(StepsLine.Margin.Left, firstContainer.ActualHeight / 2, StepsLine.Margin.Right, lastContainer.ActualHeight / 2);
            StepsLine.Height = StepsListBox.ActualHeight - StepsLine.Margin.Top - StepsLine.Margin.Bottom;
        }

        private void SecuritySetupView_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Unhooking the handler makes the PropertyChanged subscription happen once even if
            // Loaded fires again; DataContext must already be a SecuritySetupViewModel here or the
            // cast throws.
            Loaded -= SecuritySetupView_OnLoaded;

            ((SecuritySetupViewModel)DataContext).PropertyChanged += SecuritySetupViewModel_ActiveItemChanged;
        }

        /// <summary>
        /// Chooses a slide direction from the id recorded by the view model's NavigateToAsync: one
        /// id brings the new content in from 50 px on the left, the other from 50 px on the right,
        /// with a 200 ms fade-in; any other id leaves both animations null, so the content changes
        /// with no transition.
        /// </summary>
        private void SecuritySetupViewModel_ActiveItemChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(SecuritySetupViewModel.ActiveItem))
            {
                return;
            }

            var dataContext = (SecuritySetupViewModel)DataContext;
            DoubleAnimation opacityAnimation = null;
            DoubleAnimation translateAnimation = null;

            if (dataContext.LastNavigateToId == "E0FAF2AE-1F8F-4866-B98A-417D2BB41331")
            {
                opacityAnimation = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(200)))
                {
                    EasingFunction = new CircleEase
                    {
                        EasingMode = EasingMode.EaseInOut
                    }
                };
                translateAnimation = new DoubleAnimation(-50, 0, new Duration(TimeSpan.FromMilliseconds(250)))
                {
                    EasingFunction = new CircleEase
                    {
                        EasingMode = EasingMode.EaseOut
                    }
                };
            }

            if (dataContext.LastNavigateToId == "4247C9E4-305F-4B01-BA31-8AF672626FFF")
            {
                opacityAnimation = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(200)))
                {
                    EasingFunction = new CircleEase
                    {
                        EasingMode = EasingMode.EaseInOut
                    }
                };
                translateAnimation = new DoubleAnimation(50, 0, new Duration(TimeSpan.FromMilliseconds(250)))
                {
                    EasingFunction = new CircleEase
                    {
                        EasingMode = EasingMode.EaseOut
                    }
                };
            }

            if (translateAnimation != null && opacityAnimation != null)
            {
                // Existing animations on opacity and X offset are removed before the new ones
                // start, so every transition begins from its own start values of 0 opacity and ±50
                // px.
                ActiveItem.BeginAnimation(OpacityProperty, null);
                ActiveItemTranslate.BeginAnimation(TranslateTransform.XProperty, null);
                ActiveItem.BeginAnimation(OpacityProperty, opacityAnimation);
                ActiveItemTranslate.BeginAnimation(TranslateTransform.XProperty, translateAnimation);
            }
        }
    }
}
