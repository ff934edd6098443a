/*
 * Holds the shared, observable state of the running console: the current user operation and
 * whether a reboot is needed. Each setter raises a property-change notification only when the
 * value actually changes.
 */
using Caliburn.Micro;
using NorteNor.Interop;
using System.ComponentModel.Composition;

namespace NorteNor.OBVIZA.Console
{
    /// <summary>
    /// ConsoleStartup creates one instance and registers it in Autofac as a single instance, so
    /// every consumer of IApplicationContext sees the same state.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ApplicationContext : PropertyChangedBase, IApplicationContext
    {
        private IUserOperation _userOperation;
        private bool _isRebootRequired;

        public IUserOperation UserOperation
        {
            get
            {
                return _userOperation;
            }

            set
            {
                if (_userOperation == value)
                {
                    return;
                }
                _userOperation = value;
                NotifyOfPropertyChange(() => UserOperation);
            }
        }

        public bool IsRebootRequired
        {
            get
            {
                return _isRebootRequired;
            }

            set
            {
                if (_isRebootRequired == value)
                {
                    return;
                }
                _isRebootRequired = value;
                NotifyOfPropertyChange(() => IsRebootRequired);
            }
        }

        /// <summary>
        /// Goes through the property, so listeners are notified on the first call only; later calls
        /// find the flag already true and return early.
        /// </summary>
        public void RebootRequired()
        {
            IsRebootRequired = true;
        }
    }
}
