/*
 * Carries one Bluetooth device's name, type, address and pairing flag, which
 * EnrollmentScope.GetDevices copies from a COM device record. It raises PropertyChanged when a
 * setter changes a value. The setters are internal, so outside code can read these values but only
 * this assembly fills them. The COM record itself is kept in DeviceCom so that enrollment can pass
 * the original object back to the provider.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using NorteNor.Interop.Bluetooth.IA.Annotations;

namespace NorteNor.Interop.Bluetooth.IA
{
    class BluetoothDevice : IBluetoothDevice, INotifyPropertyChanged
    {
        string _name;
        BluetoothDeviceType _type;
        string _macAddress;
        bool _isPaired;

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        void NotifyOfPropertyChange([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string Name
        {
            get { return _name; }
            internal set
            {
                // Equal values return early, so assigning the same name twice raises no event;
                // each setter below has the same guard.
                if (_name == value)
                    return;
                _name = value;
                NotifyOfPropertyChange();
            }
        }

        public BluetoothDeviceType Type
        {
            get { return _type; }
            internal set
            {
                if (_type == value)
                    return;
                _type = value;
                NotifyOfPropertyChange();
            }
        }

        public string MacAddress
        {
            get { return _macAddress; }
            internal set
            {
                if (_macAddress == value)
                    return;
                _macAddress = value;
                NotifyOfPropertyChange();
            }
        }

        public bool IsPaired
        {
            get { return _isPaired; }
            internal set
            {
                if (_isPaired == value)
                    return;
                _isPaired = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// The COM object this device was built from. EnrollmentScope.Enroll hands it to the
        /// provider, which is why only instances made by GetDevices can be enrolled.
        /// </summary>
        internal DPTokensHardBT.IBtDeviceData DeviceCom { get; set; }
    }
}
