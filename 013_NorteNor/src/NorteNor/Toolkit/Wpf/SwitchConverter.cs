namespace NorteNor.Toolkit.Wpf
{
    using System;
    using System.Collections.Generic;    
    using System.Collections.ObjectModel;
    using System.Linq;    
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Markup;

    /// <summary>
    /// Represents single case statement used by <see cref="SwitchConverter"/>.
    /// </summary>
    [ContentProperty("Then")]
    public sealed class SwitchCase : DependencyObject
    {
        public static readonly DependencyProperty WhenProperty =
            DependencyProperty.Register("When", typeof(object), typeof(SwitchCase), new PropertyMetadata(null));
        
        public static readonly DependencyProperty ThenProperty =
            DependencyProperty.Register("Then", typeof(object), typeof(SwitchCase), new PropertyMetadata(null));

        public SwitchCase()
        {
        }

        /// <summary>
        /// The actual value which will be compared.
        /// </summary>
        public object When
        {
            get { return GetValue(WhenProperty); }
            set { SetValue(WhenProperty, value); }
        }

        /// <summary>
        /// The value to be returned if value matches.
        /// </summary>
        public object Then
        {
            get { return GetValue(ThenProperty); }
            set { SetValue(ThenProperty, value); }
        }
    }

    /// <summary>
    /// <see cref="SwitchConverter.Cases">SwitchConverter.Cases</see> collection implementation.
    /// </summary>
    /// <remarks>
    /// <see cref="SwitchCaseCollection"/> has internal constructor and 
    /// therefore can't be instantiated and populated via XAML. Instead
    /// cases are added automatically based on the whole
    /// <see cref="SwitchConverter"/> markup.
    /// </remarks>
    public sealed class SwitchCaseCollection : Collection<SwitchCase>
    {
        /// <summary>
        /// Internal constructor to prevent the class from
        /// being publicly instantiated.
        /// </summary>
        internal SwitchCaseCollection()
        {
        }

        /// <summary>
        /// Adds <see cref="SwitchCase"/> items to the
        /// <see cref="T:System.Collections.Generic.ICollection`1"></see>.
        /// </summary>
        /// <param name="when">Was case.</param>
        /// <param name="then">Then case.</param>
        public void Add(object when, object then)
        {
            // Lets code add cases with collection-initializer pairs, such as { when, then }.
            this.Add(new SwitchCase
            {
                When = when,
                Then = then
            });
        }
    }

    /// <summary>
    /// Simple switch converter.
    /// </summary>
    /// <example>
    /// <code lang="XAML">
    /// <local:SwitchConverter x:Key="statusToBrushConverter">
    ///     <local:SwitchCase When="{x:Static core:DeviceCapabilities.OperativeWithNoErrors}"
    ///                       Then="{StaticResource OperativeBrush}" />    
    ///     <local:SwitchCase When="{x:Static core:DeviceCapabilities.Exists}"
    ///                       Then="{StaticResource NonOperativeBrush}" />    
    /// </local:SwitchConverter>
    /// </code>
    /// </example>
    [ContentProperty("Cases")]
    public class SwitchConverter : DependencyObject, IValueConverter
    {
        public static readonly DependencyProperty ElseProperty =
            DependencyProperty.Register("Else", typeof(object), typeof(SwitchConverter), new PropertyMetadata(null, null));

        public SwitchConverter()
            : this(new SwitchCaseCollection())
        {
        }

        /// <summary>
        /// Cases is set only here and is never null. StringComparison starts as OrdinalIgnoreCase.
        /// </summary>
        internal SwitchConverter(SwitchCaseCollection cases)
        {
            if (cases == null)
                throw new ArgumentNullException("cases");

            Cases = cases;
            StringComparison = System.StringComparison.OrdinalIgnoreCase;
        }

        /// <summary>
        /// Gets the collection of <see cref="SwitchCase"/>
        /// objects that can compare <see cref="System.Object"/>
        /// and return desired value.
        /// </summary>
        public SwitchCaseCollection Cases { get; private set; }

        /// <summary>
        /// Gets or sets the comparison method to use
        /// when comparing strings. Default comparison
        /// is case-insensitive.
        /// </summary>
        public StringComparison StringComparison { get; set; }

        /// <summary>
        /// Gets or sets the value to return
        /// if none of <see cref="SwitchCase"/>
        /// cases match.
        /// </summary>
        /// <remarks>
        /// If <see cref="Else"/> is not set, converter 
        /// returns null in case of a failed match.
        /// </remarks>
        public object Else
        {
            get { return GetValue(ElseProperty); }
            set { SetValue(ElseProperty, value); }
        }

        #region IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                // A null value matches the first case whose When is also null. If there is none,
                // Else is returned.
                var defaultCase = Cases.FirstOrDefault(x => x.When == null);
                if (defaultCase != null)
                {
                    return defaultCase.Then;
                }
                return this.Else;
            }

            // try to find a matching case
            foreach (var c in Cases.Where(x => x.When != null))
            {
                // Two strings are compared with StringComparison, so by default "ON" matches "on".
                if (value is string && c.When is string
                    && string.Equals((string)value, (string)c.When, StringComparison))
                {
                    return c.Then;
                }

                var condition = c.When;
                // Otherwise When is converted to the value's type and compared with Equals. For
                // example, an int 5 against When="5" from XAML becomes 5 and matches.
                if (TryConvert(culture, value, ref condition))
                {
                    if (value.Equals(condition))
                    {
                        return c.Then;
                    }
                }
            }

            // if match was not found then return the else case
            return this.Else;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back is not supported, so the converter suits one-way bindings only.
            throw new NotSupportedException();
        }

        #endregion IValueConverter

        private static bool TryConvert(CultureInfo culture, object value1, ref object value2)
        {
            var type1 = value1.GetType();
            var type2 = value2.GetType();

            // With equal types no conversion is needed and value2 is left unchanged.
            if (type1 == type2)
            {
                return true;
            }

            if (type1.IsEnum)
            {
                // An enum When is parsed by name, ignoring case, so "exists" matches the Exists
                // member. A name that isn't defined makes Enum.Parse throw out of Convert.
                value2 = Enum.Parse(type1, value2.ToString(), true);
                return true;
            }

            var convertible1 = value1 as IConvertible;
            var convertible2 = value2 as IConvertible;
            if (convertible1 != null && convertible2 != null)
            {
                // ChangeType uses the binding culture, so text such as "1,5" parses differently
                // per culture. A failed conversion throws out of Convert rather than returning
                // false.
                value2 = System.Convert.ChangeType(value2, type1, culture);
                return true;
            }

            // Differing types where either side isn't IConvertible simply count as no match.
            return false;
        }
    }
}
