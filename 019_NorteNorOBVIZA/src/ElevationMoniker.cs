using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace NorteNor.OBVIZA
{
    /// <summary>
    /// Creates TClass out of process with administrator rights through the elevation moniker and
    /// hands it out as a disposable wrapper.
    /// </summary>
    public class ElevationMoniker<TInterface, TClass> : IElevationMoniker<TInterface> where TInterface : class
        where TClass : TInterface
    {
        public IElevated<TInterface> Create()
        {
            // The launcher's half of the console's -mode:OutOfProc handshake: the server opens this
            // event, sets it once its class is registered, then waits on it until it is set again.
            var handshake = new EventWaitHandle(false, EventResetMode.AutoReset, typeof(TClass).AssemblyQualifiedName);
            var ready = Task.Run(() => handshake.WaitOne());
            try
            {
                return new Elevated<TInterface>(ElevatedMoniker.CreateObject<TInterface, TClass>(), handshake, ready);
            }
            catch (COMException e) when (e.HResult == -2147023673)
            {
                handshake.Dispose();
                throw new OperationCanceledException(e.Message, e);
            }
        }

        #region Nested Types

        private class Elevated<T> : IElevated<T>
        {
            private bool isDisposed;
            private readonly EventWaitHandle handshake;
            private readonly Task ready;

            public T Instance { get; }

            public Elevated(T instance, EventWaitHandle handshake, Task ready)
            {
                this.Instance = instance;
                this.handshake = handshake;
                this.ready = ready;
            }

            #region Implementation of IDisposable

            /// <summary>
            /// The flag makes repeated Dispose release the COM object only once.
            /// </summary>
            public void Dispose()
            {
                if (isDisposed)
                {
                    return;
                }

                ElevatedMoniker.ReleaseObject(Instance);
                // Once an out-of-process server's ready signal is taken, setting the event again
                // ends it; a class in the surrogate never signals, and the set ends the wait.
                handshake.Set();
                ready.Wait(TimeSpan.FromSeconds(5));
                handshake.Dispose();
                isDisposed = true;
            }

            #endregion
        }

        #endregion
    }
}
