/*
 * Simulates a single-finger enrollment session with no reader present. The constructor starts a
 * scripted loop that changes scan progress, message text and the failure flag on timers, and each
 * real change raises PropertyChanged. IsActive is the state shared by the loop, WaitForCancel,
 * Cancel and RaiseCompleted: clearing it stops the loop and releases waiters. Subscribers must
 * attach right after construction, because the first scripted change arrives two seconds later.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using NorteNor.Interop;


namespace NorteNor.Interop.Fingerprint.Stubs
{
    internal class SingleFingerEnrollmentScope : ISingleFingerEnrollmentScope, INotifyPropertyChanged, IDisposable
    {
        private int _scanRange;
        private int _scanNumber;
        private string _message;
        private FingerPositions _currentFinger;
        private bool _isScanFailure;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // No null check is needed because PropertyChanged starts with an empty delegate.
            // Events raised from the constructor reach only that delegate.
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));     
        }

        #region ISingleFingerEnrollmentScope Members
        public int ScanRange
        {
            get
            {
                return _scanRange;
            }
            private set
            {
                if (_scanRange == value)
                    return;
                _scanRange = value;
                OnPropertyChanged();
            }
        }

        public int ScanNumber 
        { 
            get 
            { 
                return _scanNumber;
            }
            private set
            {
                if (_scanNumber == value)
                    return;
                _scanNumber = value;
                OnPropertyChanged();
                // Each change of scan number clears the failure flag, so a new scan starts as not
                // failed. This raises a second notification only when the flag was set.
                IsScanFailure = false;
            }
            
        }

        public string Message 
        {
            get
            {
                return _message;
            }
            private set
            {
                if (_message == value)
                    return;
                _message = value;
                OnPropertyChanged();
            }
        }

        public FingerPositions CurrentFinger 
        {
            get
            {
                return _currentFinger;
            }
            set
            {
                if (_currentFinger == value)
                    return;
                _currentFinger = value;
                OnPropertyChanged();
            }
        }

        public bool IsScanFailure 
        {
            get
            {
                return _isScanFailure;
            }
            set
            {
                if (_isScanFailure == value)
                    return;
                _isScanFailure = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged = delegate { };

      
        /// <summary>
        /// The constructor sets it true and Cancel or RaiseCompleted set it false. Nothing sets it
        /// true again, so a stopped scope stays stopped.
        /// </summary>
        public bool IsActive
        {
            get;
            private set;
        }
        #endregion

      
        #region IEnrollmentScope Members
        public void RaiseCompleted()
        {
            IsActive = false;
            Completed(this, EventArgs.Empty);
        }

        
        /// <summary>
        /// Polls every 200 ms, so it completes up to 200 ms after IsActive turns false, or at once
        /// if the scope is already inactive.
        /// </summary>
        public async Task WaitForCancel()
        {
            while (IsActive)
            {
                await Task.Delay(200);
            }
        }

        public Task Cancel()
        {
            IsActive = false;
            return Task.Delay(2000);    // delay to simulate data commit
        }

        public event EventHandler<EventArgs> Completed = delegate { };

        public void Dispose()
        {
        }
        #endregion

        public SingleFingerEnrollmentScope()
        {
            Message = "Menandri tacimates repudiare ius in, purto cetero invidunt pri cu.";
            // The field is already 0, so this assignment raises nothing and leaves IsScanFailure
            // unchanged.
            ScanNumber = 0;
            ScanRange = 4;
            IsActive = true;
            // An async void method runs synchronously only until its first await, so the
            // constructor returns at once and later changes run on the continuation's context.
            SimulateScan();
        }

        async void SimulateScan()
        {
            const int waitPeriod = 2000;
            // IsActive is checked only at the top of the loop, so a pass already begun runs to its
            // end after Cancel. One pass waits 2000×7 + 1000 + 3000×2 = 21000 ms; waitPeriod * 3/2
            // is 6000/2 = 3000.
            while (IsActive)
            {
                await Task.Delay(waitPeriod);
                // On the first pass ScanRange is already 4, so nothing fires. On later passes it
                // goes back from 5 to 4 and notifies.
                ScanRange = 4;
                await Task.Delay(waitPeriod);
                ScanNumber = 1;
                await Task.Delay(waitPeriod);
                ScanNumber = 2;
                Message = "Alia gloriatur consequuntur ea vis, no mucius noster constituam mel, nostro definitionem id duo.";
                await Task.Delay(waitPeriod);
                IsScanFailure = true;
                await Task.Delay(waitPeriod / 2);
                IsScanFailure = false;
                await Task.Delay(waitPeriod * 3/2);
                IsScanFailure = true;
                await Task.Delay(waitPeriod * 3 / 2);
                // Clearing and then setting the flag at once raises two notifications back to back
                // and leaves the flag set.
                IsScanFailure = false;
                IsScanFailure = true;
                await Task.Delay(waitPeriod);
                ScanNumber = 3;
                await Task.Delay(waitPeriod);
                ScanNumber = 4;
                ScanRange = 5;
                Message = "Ne quo iusto scriptorem, laudem partem recusabo an per. Ne pro etiam erant nullam.";
                await Task.Delay(waitPeriod);
                ScanNumber = 5;
            }
        }
    }
}
