namespace NorteNor.Interop.Bluetooth
{
    /// <summary>
    /// Bluetooth-specific policy keys.
    /// </summary>
    public static class PolicyKeysBluetooth
    {
        /// <summary>
        /// "Silent Authentication" means that client will perform IAuthenticationControl.Identify on plugged in device.
        /// </summary>
        public const string IsSilentAuthenticationEnabled = "F4FCE03E-BADE-4D5F-BF63-F0BF05D182A4";

        /// <summary>
        /// "Lock on Disconnect" means that client can lock the database when device was disconnected.
        /// </summary>
        /// <remarks>Note that this policy is a client-facing policy</remarks>
        public const string LockOnDisconnect = "85BA4467-2048-4E8B-8207-3E38FDB61171";
    }
}
