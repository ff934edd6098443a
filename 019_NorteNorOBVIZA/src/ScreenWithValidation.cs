using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Caliburn.Micro;

namespace NorteNor.OBVIZA
{
    /// <summary>
    /// A screen that reports validation errors to its view. Validator.ValidateAll checks every
    /// field; once errors are shown, each field that changes is checked again as it changes
    /// (real-time validation) until ResetRealTimeValidation.
    /// </summary>
    public class ScreenWithValidation : Screen, INotifyDataErrorInfo
    {
        private bool isRealTimeValidation;

        public ScreenWithValidation()
        {
            Validator = new NotifyDataErrorInfoHelper(this);
            Validator.ErrorsChanged += (s, e) => ErrorsChanged?.Invoke(this, e);
            Validator.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != nameof(NotifyDataErrorInfoHelper.HasErrors)) return;
                if (Validator.HasErrors) isRealTimeValidation = true;
                NotifyOfPropertyChange(nameof(HasErrors));
            };
        }

        public NotifyDataErrorInfoHelper Validator { get; }

        public bool HasErrors => Validator.HasErrors;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public IEnumerable GetErrors(string propertyName)
        {
            return Validator.GetErrors(propertyName);
        }

        /// <summary>
        /// In real-time validation, checks the new value of one field: its attributes first, then
        /// the screen's own rules for that field when it is an IValidatableObject.
        /// </summary>
        protected void EnsureValidateProperty<T>(T value, string propertyName)
        {
            if (!isRealTimeValidation) return;

            if (!Validator.ValidateProperty(value, propertyName)) return;

            if (this is IValidatableObject validatable)
            {
                var error = validatable.Validate(new ValidationContext(this) { MemberName = propertyName })
                    .FirstOrDefault(p => p.MemberNames.Contains(propertyName));
                if (error != null) Validator.SetError(error.ErrorMessage, propertyName);
            }
        }

        /// <summary>Fields are no longer checked as they change, until errors are shown again.</summary>
        protected void ResetRealTimeValidation()
        {
            isRealTimeValidation = false;
        }
    }
}
