using System;
using System.Runtime.InteropServices;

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
            try
            {
                return new Elevated<TInterface>(ElevatedMoniker.CreateObject<TInterface, TClass>());
            }
            catch (COMException e) when (e.HResult == -2147023673)
            {
                throw new OperationCanceledException(e.Message, e);
            }
        }

        #region Nested Types

        private class Elevated<T> : IElevated<T>
        {
            private bool isDisposed;

            public T Instance { get; }

            public Elevated(T instance)
            {
                this.Instance = instance;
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
                isDisposed = true;
            }

            #endregion
        }

        #endregion
    }
}
