namespace NorteNor.Interop.Bluetooth
{
    /// <summary>
    /// Generic provider for authentication attribute.
    /// </summary>
    public interface IBluetoothTokenProvider : IFeatureSupport
    {
        /// <summary>
        /// Returns enrollment scope.
        /// </summary>
        /// <param name="userOperation">Database row of the user to use for enrollment.</param>
        IEnrollmentScope GetEnrollmentScope(IUserOperation userOperation);

        /// <summary>
        /// Returns authentication scope.
        /// </summary>
        IAuthenticationScope GetAuthenticationScope();
    }
}
