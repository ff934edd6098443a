/*
 * Turns a busy flag into a disposable scope: creating the scope sets busy on and disposing it sets
 * busy off, so callers wrap their work in a using block. The manager overload hands out the
 * manager's own scope instead.
 */
using System;
using Caliburn.Micro;

namespace NorteNor.OBVIZA
{
    public static class Busy
    {
        public static IDisposable Direct(Action<bool> busyAction)
        {
            if (busyAction == null)
            {
                throw new ArgumentNullException(nameof(busyAction));
            }

            return new Indicator(busyAction);
        }

        public static IDisposable Direct(IHaveBusy haveBusy)
        {
            if (haveBusy == null)
            {
                throw new ArgumentNullException(nameof(haveBusy));
            }

            return new Indicator(p => haveBusy.IsBusy = p);
        }

        public static IDisposable Direct(IBusyManager busyManager)
        {
            if (busyManager == null)
            {
                throw new ArgumentNullException(nameof(busyManager));
            }

            return busyManager.GetBusyScope();
        }

        /// <summary>
        /// Calls the action with true as soon as it is constructed, and with false every time
        /// Dispose is called.
        /// </summary>
        private class Indicator : IDisposable
        {
            private readonly Action<bool> action;

            public Indicator(Action<bool> action)
            {
                this.action = action;
                action(true);
            }

            public void Dispose()
            {
                action(false);
            }
        }
    }
}
