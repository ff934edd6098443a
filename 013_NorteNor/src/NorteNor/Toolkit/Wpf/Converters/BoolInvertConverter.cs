/*
 * Converts a binding value to its boolean negation in both directions, treating null or any
 * non-bool value as false, so such input yields true.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace NorteNor.Toolkit.Wpf.Converters
{
    internal class BoolInvertConverter : IValueConverter
    {
        #region IValueConverter
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !((value as Nullable<bool>) ?? false);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !((value as Nullable<bool>) ?? false);
        }
        #endregion
    }
}
