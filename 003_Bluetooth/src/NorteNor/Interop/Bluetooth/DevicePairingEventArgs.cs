/*
 * Event payload reporting a device's pairing state and an optional pair code.
 */
using System;

namespace NorteNor.Interop.Bluetooth
{
    public class DevicePairingEventArgs : EventArgs
    {
        public bool IsPaired { get; private set; }

        public string PairCode { get; private set; }

        /// <summary>
        /// Omitting the pair code leaves it null.
        /// </summary>
        public DevicePairingEventArgs(bool isPaired, string pairCode = null)
        {
            IsPaired = isPaired;
            PairCode = pairCode;
        }
    }
}
