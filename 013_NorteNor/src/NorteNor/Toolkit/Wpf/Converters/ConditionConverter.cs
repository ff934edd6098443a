using System;
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace NorteNor.Toolkit.Wpf.Converters
{
    /// <summary>
    /// Base of the standard converters: a test on the source value picks one of two results, and
    /// Invert swaps them. Bool results are true/false; visibility results are Visible and
    /// Collapsed (or Hidden).
    /// </summary>
    internal abstract class ConditionConverter : IValueConverter
    {
        private readonly object whenTrue;
        private readonly object whenFalse;

        protected ConditionConverter(object whenTrue, object whenFalse, bool invert)
        {
            this.whenTrue = invert ? whenFalse : whenTrue;
            this.whenFalse = invert ? whenTrue : whenFalse;
        }

        protected static object Bool { get { return true; } }
        protected static object NotBool { get { return false; } }
        protected static object Visible { get { return Visibility.Visible; } }
        protected static object Collapsed { get { return Visibility.Collapsed; } }
        protected static object Hidden { get { return Visibility.Hidden; } }

        protected abstract bool Test(object value);

        #region IValueConverter
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Test(value) ? whenTrue : whenFalse;
        }

        /// <summary>
        /// Only a bool source can be recovered: the result equal to the "true" result gives true.
        /// </summary>
        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion

        protected object ConvertBackToBool(object value)
        {
            return Equals(value, whenTrue);
        }
    }

    /// <summary>True for a bool true; null and non-bool input count as false.</summary>
    internal abstract class BoolConditionConverter : ConditionConverter
    {
        protected BoolConditionConverter(object whenTrue, object whenFalse, bool invert) : base(whenTrue, whenFalse, invert) { }

        protected override bool Test(object value) { return (value as bool?) ?? false; }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConvertBackToBool(value);
        }
    }

    /// <summary>True for a string that is not null or empty.</summary>
    internal abstract class StringConditionConverter : ConditionConverter
    {
        protected StringConditionConverter(object whenTrue, object whenFalse, bool invert) : base(whenTrue, whenFalse, invert) { }

        protected override bool Test(object value) { return !string.IsNullOrEmpty(value as string); }
    }

    /// <summary>True for a number above zero or a collection with items.</summary>
    internal abstract class CountConditionConverter : ConditionConverter
    {
        protected CountConditionConverter(object whenTrue, object whenFalse, bool invert) : base(whenTrue, whenFalse, invert) { }

        protected override bool Test(object value)
        {
            if (value is ICollection collection) return collection.Count > 0;
            if (value is IEnumerable enumerable && !(value is string)) return enumerable.GetEnumerator().MoveNext();
            if (value is IConvertible convertible && !(value is string)) return convertible.ToDecimal(CultureInfo.InvariantCulture) > 0;
            return false;
        }
    }

    /// <summary>True for a value that is not null.</summary>
    internal abstract class NullConditionConverter : ConditionConverter
    {
        protected NullConditionConverter(object whenTrue, object whenFalse, bool invert) : base(whenTrue, whenFalse, invert) { }

        protected override bool Test(object value) { return value != null; }
    }
}
