/*
 * Control that gathers the validation errors of its DataContext, when that implements
 * INotifyDataErrorInfo, and exposes them as a read-only, de-duplicated Errors list. A DataContext
 * change moves the ErrorsChanged subscription to the new source and empties the cache. Each
 * ErrorsChanged event refreshes one cache entry per property name, and every change rebuilds
 * Errors from the whole cache.
 */
using System.Linq;

namespace NorteNor.Toolkit.Wpf
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// ValidationSummary UI
    /// Collects and displays validation errors from an object that implements INotifyDataErrorInfo
    /// </summary>
    public class ValidationSummary : Control
    {
        private static readonly DependencyPropertyKey ErrorsPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "Errors",
                typeof(IEnumerable<object>),
                typeof(ValidationSummary), new PropertyMetadata(null));
        
        public static readonly DependencyProperty ErrorsProperty =
            ErrorsPropertyKey.DependencyProperty;

        /// <summary>
        /// The source currently subscribed to, kept so its handler can be detached when DataContext
        /// changes.
        /// </summary>
        private INotifyDataErrorInfo notifyErrorInfo;

        /// <summary>
        /// Errors property.
        /// </summary>
        public IEnumerable<object> Errors
        {
            get
            {
                return (IEnumerable<object>)GetValue(ErrorsProperty);
            }

            private set
            {
                SetValue(ErrorsPropertyKey, value);
            }
        }

        /// <summary>
        /// Overriding DefaultStyleKey makes WPF look up a theme style keyed by this type.
        /// </summary>
        static ValidationSummary()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ValidationSummary),
                new FrameworkPropertyMetadata(typeof(ValidationSummary)));
        }

        // Dictionary of errors keyed by the name of the property that is in error 
        private readonly Dictionary<string, System.Collections.IEnumerable> notifyErrorInfoCache = new Dictionary<string, System.Collections.IEnumerable>();

        public ValidationSummary()
        {
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (notifyErrorInfo != null)
            {
                notifyErrorInfo.ErrorsChanged -= INotifyDataErrorInfo_ErrorsChanged;
            }

            // A DataContext without INotifyDataErrorInfo leaves this null, so the cleared cache
            // yields an empty Errors list.
            notifyErrorInfo = e.NewValue as INotifyDataErrorInfo;
            notifyErrorInfoCache.Clear();
            UpdateErrors();

            if (notifyErrorInfo != null)
            {
                notifyErrorInfo.ErrorsChanged += INotifyDataErrorInfo_ErrorsChanged;
            }
        }

        private void INotifyDataErrorInfo_ErrorsChanged(object sender, DataErrorsChangedEventArgs e)
        {
            if (notifyErrorInfo == null) { return; }

            // When the source reports no errors at all, every cached entry is dropped rather than
            // refreshing only the named property.
            if (!notifyErrorInfo.HasErrors)
            {
                notifyErrorInfoCache.Clear();
            }
            else
            {
                // A null property name, meaning entity-level errors, is stored under the
                // empty-string key because Dictionary keys can't be null.
                notifyErrorInfoCache[e.PropertyName ?? string.Empty] = notifyErrorInfo.GetErrors(e.PropertyName);
            }

            UpdateErrors();
        }

        private void UpdateErrors()
        {                     
            // Example: the cache {Name: ["Required"], Email: ["Required", "Invalid"]} gives Errors
            // ["Required", "Invalid"]. Null entries are skipped, and duplicates across properties
            // collapse by default equality.
            Errors = notifyErrorInfoCache.Values
                .Where(p => p != null)
                .SelectMany(p => p.OfType<object>())
                .Distinct()
                .ToArray();
        }
    }
}
