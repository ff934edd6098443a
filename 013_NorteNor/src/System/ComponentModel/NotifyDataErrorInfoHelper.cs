using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;

namespace System.ComponentModel
{
    /// <summary>
    /// Класс помощник для <see cref="INotifyDataErrorInfo"/> интерфейса.
    /// </summary>
    /// <remarks>
    /// Реализации данного класса следует хранить в отдельных приватных полях класса,
    /// а использующий класс может реализовывать свойства-проводники к этим полям.
    /// </remarks>
    public sealed class NotifyDataErrorInfoHelper : INotifyPropertyChanged
    {
        /// <summary>
        /// Событие наступает, когда меняется значение любого свойства объекта.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copied to a local so that a handler removed between the null check and the call cannot
        /// cause a NullReferenceException.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private string _error;

        /// <summary>
        /// Gets или sets the error message программы проверки текущие правильности обновления of the property.Текст ошибки о состоянии текущего объекта (например, ошибки имеющись у объекта текущий момент)
        /// </summary>
        public string Error
        {
            get { return _error; }
            private set
            {
                if (_error == value)
                {
                    return;
                }

                _error = value;
                OnPropertyChanged();
            }
        }

        private ICollection<string> _errors;

        /// <summary>
        /// Множество сообщений об ошибках при проверке правильности свойств данного объекта (а не propertyName).
        /// </summary>
        public ICollection<string> Errors
        {
            get { return _errors; }
            private set
            {
                // Reference comparison. UpdateErrors always assigns a new array, so every update
                // while errors exist raises PropertyChanged for Errors.
                if (ReferenceEquals(_errors, value))
                {
                    return;
                }

                _errors = value;
                OnPropertyChanged();
            }
        }

        private bool _hasErrors;

        /// <summary>
        /// Gets a value indicating whether the entity has validation errors.Возвращает true, если в свойства текущего объекта существуют ошибки проверки.
        /// </summary>
        public bool HasErrors
        {
            get { return _hasErrors; }
            private set
            {
                if (_hasErrors == value)
                {
                    return;
                }

                _hasErrors = value;
                OnPropertyChanged();
            }
        }

        private readonly INotifyDataErrorInfo source;

        /// <summary>
        /// Gets the validation errors for a specified property or for the entire entity.
        /// </summary>
        /// <param name="propertyName">The name of the property to retrieve validation errors for;
        /// or null or <see cref="string.Empty"/> to retrieve entity-level errors.</param>
        /// <returns>The validation errors for the property or entity.</returns>
        public IEnumerable GetErrors(string propertyName)
        {
            // For a null or empty name, every stored message is returned, property-level ones
            // included.
            if (string.IsNullOrEmpty(propertyName))
            {
                return errors.Values;
            }

            string error;
            if (!errors.TryGetValue(propertyName, out error))
            {
                return Enumerable.Empty<string>();
            }

            // Only one message is kept per property, so the result has zero or one element.
            return new[] { error };
        }

        /// <summary>
        /// Occurs when the validation errors have changed for a property or for the entire entity.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged = delegate { };

        private readonly Dictionary<string, string> errors = new Dictionary<string, string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="NotifyDataErrorInfoHelper"/> class.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <exception cref="System.ArgumentNullException">source</exception>
        public NotifyDataErrorInfoHelper(INotifyDataErrorInfo source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // Validation runs against the attributes of this object's type.
            this.source = source;
        }

        /// <summary>
        /// Validates this <see cref="NotifyDataErrorInfoHelper"/> instance.
        /// </summary>
        /// <returns><see cref="bool"/> indicates if this instance is valid.</returns>
        public bool ValidateAll()
        {
            var validationResults = new List<ValidationResult>();

            // The final true checks every attribute, not only Required.
            if (Validator.TryValidateObject(source, new ValidationContext(source), validationResults, true))
            {
                ResetAll();
                return true;
            }

            ResetAll();

            // A result with no member names is stored under the empty key. If several results name
            // the same member, the last one wins.
            foreach (var validationResult in validationResults)
            {
                SetError(validationResult.ErrorMessage, validationResult.MemberNames.FirstOrDefault());
            }
            return false;
        }

        /// <summary>
        /// Validates the property.
        /// </summary>
        /// <param name="value">The value, which will be set to <paramref name="propertyName"/>.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>Returns <see cref="bool"/> indicating whether the property passed validation.</returns>
        /// <exception cref="System.ArgumentNullException">propertyName</exception>
        public bool ValidateProperty<T>(T value, [CallerMemberName] string propertyName = null)
        {
            if (propertyName == null)
            {
                throw new ArgumentNullException("propertyName");
            }

            var validationContext = new ValidationContext(source) { MemberName = propertyName };
            var validationResults = new List<ValidationResult>();

            // Throws ArgumentException if propertyName is not a property of the source type.
            if (Validator.TryValidateProperty(value, validationContext, validationResults))
            {
                Reset(propertyName);
                return true;
            }

            // Only the first failing message is stored, because the loop ends after one pass.
            foreach (var validationResult in validationResults)
            {
                SetError(validationResult.ErrorMessage, propertyName);
                break;
            }
            return false;
        }

        /// <summary>
        /// Sets the error.
        /// </summary>
        public void SetError(string error, [CallerMemberName] string propertyName = null)
        {
            // A null name maps to the empty key, which holds entity-level errors. A null error
            // removes the entry instead of storing it.
            if (propertyName == null)
            {
                propertyName = string.Empty;
            }
            if (error != null)
            {
                errors[propertyName] = error;
            }
            else
            {
                errors.Remove(propertyName);
            }

            UpdateErrors();

            // ErrorsChanged starts with an empty delegate, so it is never null here. The sender is
            // the source object, not this helper. UpdateErrors runs first so that handlers read
            // the current HasErrors.
            ErrorsChanged(source, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Resets the error for specified property.
        /// </summary>
        public void Reset([CallerMemberName] string propertyName = null)
        {
            // Unlike SetError, a null name is rejected here rather than mapped to the empty key.
            if (propertyName == null)
            {
                throw new ArgumentNullException("propertyName");
            }
            errors.Remove(propertyName);

            UpdateErrors();

            ErrorsChanged(source, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Resets all validation errors.
        /// </summary>
        public void ResetAll()
        {
            // Keys is a live view, so it is copied before Clear empties it. The copy lets each
            // property that had an error get its own ErrorsChanged.
            var keys = errors.Keys.ToArray(); // hard-copy of keys
            errors.Clear();

            UpdateErrors();

            // The entity-level change is signalled first, then each cleared property in turn.
            ErrorsChanged(source, new DataErrorsChangedEventArgs(string.Empty));
            foreach (var propertyName in keys)
            {
                ErrorsChanged(source, new DataErrorsChangedEventArgs(propertyName));
            }
        }

        private void UpdateErrors()
        {
            var errorMessages = errors.Values;
            if (errorMessages.Count > 0)
            {
                // Error takes the first value in dictionary enumeration order, which Dictionary
                // does not promise to be insertion order.
                Error = errorMessages.FirstOrDefault();
                Errors = errorMessages.ToArray();
                HasErrors = true;
            }
            else
            {
                Error = null;
                Errors = null;
                HasErrors = false;
            }
        }
    }
}
